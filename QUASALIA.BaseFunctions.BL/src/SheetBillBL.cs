/*
 * Checks a sheet bill before saving: it must name a sheet template, and that template must still
 * load, otherwise an exception stops the save. SheetFolder_ID is added to the minimal property
 * list.
 */
using System;
using System.Collections.Generic;

using FendaVan.WPFFrameworks;
using FendaVan.WebPluginFramework;
using FendaVan.WebPluginFramework.Security;
using Forks.EnterpriseServices.DomainObjects2.DQuery;
using Forks.EnterpriseServices.BusinessInterfaces;
using FendaVan.WPFFrameworks.Utils;

using QUASALIA.BaseFunctions.BO;

namespace QUASALIA.BaseFunctions.BL
{
    [BusinessInterface(typeof(SheetBillBL))]
    public interface ISheetBillBL : IBillBL<SheetBill>
    {

    }
    public partial class SheetBillBL : BillBL<SheetBill>, ISheetBillBL
    {
        protected override void BeforeSave(SheetBill dmo)
        {
            // Both checks run before base.BeforeSave, so a bill that fails them never reaches the
            // base save steps.
            if (dmo.SheetTemplate_ID == null)
            {
                throw new Exception("电子表单模板不能为空");
            }
            var bl = BIFactory.Create<ISheetTemplateBL>(BCWrapClassType.New, this);
            // Loads through a new ISheetTemplateBL created with this as context; a null result
            // means the template no longer exists.
            var dmo2 = bl.Load(dmo.SheetTemplate_ID.Value);
            if (dmo2 == null)
            {
                throw new Exception("所填写的电子表单模板已不存在");
            }

            base.BeforeSave(dmo);
        }

        protected override List<String> MinDmoProperties
        {
            get
            {
                List<String> r = base.MinDmoProperties;
                r.Add("SheetFolder_ID");
                return r;
            }
        }
    }
}
