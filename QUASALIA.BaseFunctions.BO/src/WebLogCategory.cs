using System;
using FendaVan.WPFFrameworks;
using Forks.EnterpriseServices;
using Forks.EnterpriseServices.DataForm;

namespace QUASALIA.BaseFunctions.BO
{
    /// <summary>
    /// 对应数据库中的Table：WebLogCategory
    /// </summary>
    [Serializable()]
    [DFClass()]
    [LogicName("网站日志分类")]
    public class WebLogCategory : BaseInfo
    {

    }
}
