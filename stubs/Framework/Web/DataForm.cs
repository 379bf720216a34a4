// Stand-in for the maker's data-form layer: field captions, the container that moves values
// between controls and an object (or turns query inputs into conditions), and input factories.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.UI;
using FendaVan.WebControls2;
using FendaVan.WPFFrameworks;
using Forks.EnterpriseServices;
using Forks.EnterpriseServices.DomainObjects2;
using Forks.EnterpriseServices.DomainObjects2.DQuery;

namespace Forks.EnterpriseServices.DataForm
{
    public class DFFieldInfo
    {
        /// <summary>The caption: the class's DFCPrompt for the property, else its LogicName, else its DFPrompt, else its name.</summary>
        internal DFFieldInfo(PropertyInfo p, Type owner)
        {
            Property = p;
            var ln = (LogicNameAttribute)Attribute.GetCustomAttribute(p, typeof(LogicNameAttribute), true);
            var prompt = (DFPromptAttribute)Attribute.GetCustomAttribute(p, typeof(DFPromptAttribute), true);
            var classPrompt = owner.GetCustomAttributes(typeof(DFCPromptAttribute), true).Cast<DFCPromptAttribute>().FirstOrDefault(c => c.Property == p.Name);
            LogicName = classPrompt != null ? classPrompt.Prompt : ln != null ? ln.LogicName : prompt != null ? prompt.Prompt : p.Name;
        }

        internal readonly PropertyInfo Property;
        public string Name { get { return Property.Name; } }
        public string LogicName { get; }
    }

    public class DFFieldInfoCollection
    {
        readonly Type mType;
        internal DFFieldInfoCollection(Type type) { mType = type; }

        public DFFieldInfo this[string propertyName]
        {
            get
            {
                var p = mType.GetProperty(propertyName) ?? throw new ArgumentException(mType.Name + " has no property " + propertyName);
                return new DFFieldInfo(p, mType);
            }
        }
    }

    public class DFInfo
    {
        internal DFInfo(Type type)
        {
            Type = type;
            Fields = new DFFieldInfoCollection(type);
            var ln = (LogicNameAttribute)Attribute.GetCustomAttribute(type, typeof(LogicNameAttribute), false);
            LogicName = ln != null ? ln.LogicName : type.Name;
        }

        internal readonly Type Type;
        internal readonly string LogicName;

        /// <summary>The role for an action on the object: module.LogicName.action, e.g. BaseFunctions.公告.审核.</summary>
        internal string Role(string action) { return Type.Namespace.Split('.')[1] + "." + LogicName + "." + action; }
        public string Name { get { return Type.Name; } }
        public DFFieldInfoCollection Fields { get; }
    }

    /// <summary>One row of a grid: its values by property name.</summary>
    public class DFDataRow
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        public object this[string column]
        {
            get { return Values.TryGetValue(column, out var v) ? v : null; }
        }
    }
}

namespace FendaVan.WebControls2
{
    using Forks.EnterpriseServices.DataForm;

    /// <summary>
    /// Binds controls to properties: on an edit page it copies values between the controls and the
    /// object; on a list page the filled controls become the query's conditions.
    /// </summary>
    public class DFContainer
    {
        readonly DFInfo mInfo;
        readonly List<KeyValuePair<Control, string>> mBindings = new List<KeyValuePair<Control, string>>();
        readonly List<Tuple<string, DateInput, DateInput, string, string>> mRanges = new List<Tuple<string, DateInput, DateInput, string, string>>();

        internal DFContainer(DFInfo info) { mInfo = info; }

        public Dictionary<string, object> Parameters { get; } = new Dictionary<string, object>();

        public T Add<T>(T control, string property) where T : Control
        {
            mBindings.Add(new KeyValuePair<Control, string>(control, property));
            return control;
        }

        public Control CreateLabelFor(string property) { return new SimpleLabel(mInfo.Fields[property].LogicName); }

        public Control CreateLabelFor(string property, int width) { return new SimpleLabel(mInfo.Fields[property].LogicName, width); }

        internal void AddRange(string property, DateInput min, DateInput max, string minName, string maxName)
        {
            mRanges.Add(Tuple.Create(property, min, max, minName, maxName));
        }

        internal void AppToUI(object dmo)
        {
            foreach (var b in mBindings)
                if (b.Key is IDFInput input)
                    input.DFValue = mInfo.Type.GetProperty(b.Value).GetValue(dmo);
        }

        internal void GetFromUI(object dmo)
        {
            foreach (var b in mBindings)
            {
                var p = mInfo.Type.GetProperty(b.Value);
                if (b.Key is IDFInput input && !(b.Key is DFValueLabel) && p.CanWrite)
                    p.SetValue(dmo, Parse(input.DFValue, p.PropertyType));
                if (b.Key is DFMemoInfo memo)
                    MemoList.Read(dmo, memo.DataKind, memo.Text);
            }
        }

        /// <summary>Text inputs match by Like, other inputs by equality; date ranges by their Min/Max parameters.</summary>
        internal void AddConditions(DQueryDom dom)
        {
            foreach (var b in mBindings)
            {
                var input = b.Key as IDFInput;
                var v = input?.DFValue;
                if (v == null || (v is string s && s.Length == 0) || (b.Key is DFChoiceBox c && c.TreeFilter))
                    continue;
                var type = mInfo.Type.GetProperty(b.Value).PropertyType;
                if (type == typeof(string) && !(b.Key is ChoiceBox))
                    dom.Where.Conditions.Add(DQCondition.Like(b.Value, "%" + v + "%"));
                else
                    dom.Where.Conditions.Add(DQCondition.EQ(b.Value, Parse(v, type)));
            }
            foreach (var r in mRanges)
            {
                Parameters[r.Item4] = r.Item2.Value;
                Parameters[r.Item5] = r.Item3.Value;
                if (r.Item2.Value != null)
                    dom.Where.Conditions.Add(DQCondition.GreaterThanOrEqual(r.Item1, r.Item2.Value));
                if (r.Item3.Value != null)
                    dom.Where.Conditions.Add(DQCondition.LessThanOrEqual(r.Item1, r.Item3.Value));
            }
        }

        internal static string Format(object v)
        {
            if (v is DateTime d)
                return d == DateTime.MinValue ? "" : d.TimeOfDay == TimeSpan.Zero ? d.ToString("yyyy-MM-dd") : d.ToString("yyyy-MM-dd HH:mm:ss");
            if (v is bool b)
                return b ? "是" : "否";
            return Convert.ToString(v, CultureInfo.InvariantCulture) ?? "";
        }

        internal static object Parse(object v, Type type)
        {
            var u = Nullable.GetUnderlyingType(type) ?? type;
            if (v == null || (v is string s && s.Length == 0 && u != typeof(string)))
                return type.IsValueType && u == type ? Activator.CreateInstance(type) : null;
            if (u.IsInstanceOfType(v))
                return v;
            if (u.IsEnum)
                return Enum.ToObject(u, Convert.ToInt64(v, CultureInfo.InvariantCulture));
            if (u == typeof(bool))
                return v.ToString() == "1" || v.ToString() == "True" || v.ToString() == "是";
            if (u == typeof(DateTime))
                return DateTime.Parse(v.ToString(), CultureInfo.InvariantCulture);
            return Convert.ChangeType(v, u, CultureInfo.InvariantCulture);
        }
    }
}

namespace FendaVan.Web.Pages.Utils
{
    using Forks.EnterpriseServices.DataForm;

    public static class InputCreator
    {
        /// <summary>A choice box over the named list, bound to an ID property.</summary>
        public static DFChoiceBox DFChoiceBox(string choiceName, string displayProperty) { return new DFChoiceBox(choiceName); }

        /// <summary>A new multi-line text box each time.</summary>
        public static DFTextBox DFTextBoxFromRemark
        {
            get { return new DFTextBox { TextMode = System.Web.UI.WebControls.TextBoxMode.MultiLine, Rows = 3, Columns = 50 }; }
        }
    }

    public static class QueryCreator
    {
        public static Control 一般单据状态(DFFieldInfo field)
        {
            return new ValueComboBox(Enum.GetValues(typeof(NameValueTemplate.单据状态)).Cast<object>()
                .SelectMany(v => new[] { Convert.ToInt32(v).ToString(), v.ToString() }).ToArray());
        }

        public static Control DFBoolComboBox(this DFFieldInfo field) { return DFBoolComboBox(field, "是", "否"); }

        public static Control DFBoolComboBox(DFFieldInfo field, string trueText, string falseText) { return new ValueComboBox("1", trueText, "0", falseText); }

        /// <summary>A choice over the named list; with byID false its value is the chosen name, with byID true it feeds the tree filter.</summary>
        public static DFChoiceBox DFChoiceBox(this DFFieldInfo field, string choiceName, bool byID)
        {
            return new DFChoiceBox(choiceName) { ValueIsName = !byID, TreeFilter = byID };
        }

        /// <summary>Two date inputs whose values become the container's min and max parameters for the field.</summary>
        public static Control DateRange(DFFieldInfo field, DFContainer container, string minParameter, string maxParameter)
        {
            var panel = new HLayoutPanel();
            var min = panel.Add(new DateInput());
            panel.Add(new LiteralControl("-"));
            var max = panel.Add(new DateInput { DefaultTime = DateInputDefaultTime.Max });
            container.AddRange(field.Name, min, max, minParameter, maxParameter);
            return panel;
        }

        public static DFTextBox DFTextBox(DFFieldInfo field) { return new DFTextBox(field); }
    }

    public static class DialogUtil
    {
        /// <summary>Hands the value to the dialog's opener: closes the dialog and refreshes the opener.</summary>
        public static void SetCachedObj(Page page, object value)
        {
            page.ClientScript.RegisterStartupScript(typeof(DialogUtil), "close", "CloseDialog();", true);
        }
    }
}
