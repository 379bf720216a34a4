// Stand-in for the maker's web controls: layout panels, labels, inputs, buttons and choice boxes
// that render plain HTML and keep their state across postbacks.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using FendaVan.WebPluginFramework;
using FendaVan.WebPluginFramework.Security;
using FendaVan.WPFFrameworks;
using FendaVan.WPFFrameworks.Utils;
using Forks.EnterpriseServices;
using Forks.EnterpriseServices.DataForm;
using Forks.EnterpriseServices.DomainObjects2;
using Forks.EnterpriseServices.DomainObjects2.DQuery;

namespace FendaVan.WebControls2
{
    /// <summary>An input that the data form reads and writes as the value of one property.</summary>
    public interface IDFInput
    {
        object DFValue { get; set; }
    }

    public class VLayoutOption
    {
        public VLayoutOption(HorizontalAlign align) { Align = align; }
        internal HorizontalAlign Align;
    }

    /// <summary>Stacks its children, one row each.</summary>
    public class VLayoutPanel : WebControl
    {
        readonly List<HorizontalAlign> mAligns = new List<HorizontalAlign>();

        public VLayoutPanel() : base(HtmlTextWriterTag.Div) { }

        public T Add<T>(T control) where T : Control { return Add(control, new VLayoutOption(HorizontalAlign.NotSet)); }

        public T Add<T>(T control, VLayoutOption option) where T : Control
        {
            Controls.Add(control);
            mAligns.Add(option.Align);
            return control;
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            for (int i = 0; i < Controls.Count; i++)
            {
                var align = i < mAligns.Count && mAligns[i] != HorizontalAlign.NotSet ? " style='text-align:" + mAligns[i].ToString().ToLower() + "'" : "";
                writer.Write("<div" + align + ">");
                Controls[i].RenderControl(writer);
                writer.Write("</div>");
            }
        }
    }

    /// <summary>Lines its children up in one row.</summary>
    public class HLayoutPanel : WebControl, IEnumerable
    {
        public HLayoutPanel() : base(HtmlTextWriterTag.Div) { }

        public T Add<T>(T control) where T : Control
        {
            Controls.Add(control);
            return control;
        }

        IEnumerator IEnumerable.GetEnumerator() { return Controls.GetEnumerator(); }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            foreach (Control c in Controls)
            {
                if (!c.Visible)
                    continue;
                writer.Write("<span style='margin-right:4px'>");
                c.RenderControl(writer);
                writer.Write("</span>");
            }
        }
    }

    public class TableLayoutOption
    {
        public TableLayoutOption(HorizontalAlign h, VerticalAlign v) { H = h; V = v; }
        public TableLayoutOption(HorizontalAlign h, VerticalAlign v, Unit width) : this(h, v) { Width = width; }
        public TableLayoutOption(Unit width) { Width = width; }
        internal HorizontalAlign H;
        internal VerticalAlign V;
        internal Unit Width;
        public bool Wrap { get; set; }
    }

    /// <summary>A grid of cells; each child spans the half-open columns [c0, c1) and rows [r0, r1).</summary>
    public class TableLayoutPanel : WebControl
    {
        readonly int mColumns, mRows;
        readonly List<Tuple<int, int, int, int, Control, TableLayoutOption>> mCells = new List<Tuple<int, int, int, int, Control, TableLayoutOption>>();

        public TableLayoutPanel(int columns, int rows) : base(HtmlTextWriterTag.Table)
        {
            mColumns = columns;
            mRows = rows;
        }

        public HorizontalAlign Align { get; set; }

        public T Add<T>(int colStart, int colEnd, int rowStart, int rowEnd, T control) where T : Control
        {
            return Add(colStart, colEnd, rowStart, rowEnd, control, null);
        }

        public T Add<T>(int colStart, int colEnd, int rowStart, int rowEnd, T control, TableLayoutOption option) where T : Control
        {
            Controls.Add(control);
            mCells.Add(Tuple.Create(colStart, colEnd, rowStart, rowEnd, (Control)control, option));
            return control;
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            base.AddAttributesToRender(writer);
            if (Align == HorizontalAlign.Center)
                writer.AddStyleAttribute("margin", "0 auto");
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            int rows = Math.Max(mRows, mCells.Count == 0 ? 0 : mCells.Max(c => c.Item4));
            int cols = Math.Max(mColumns, mCells.Count == 0 ? 0 : mCells.Max(c => c.Item2));
            var covered = new bool[cols, rows];
            for (int r = 0; r < rows; r++)
            {
                writer.Write("<tr>");
                for (int c = 0; c < cols; c++)
                {
                    if (covered[c, r])
                        continue;
                    var cell = mCells.FirstOrDefault(x => x.Item1 == c && x.Item3 == r);
                    if (cell == null)
                    {
                        writer.Write("<td></td>");
                        continue;
                    }
                    for (int i = c; i < cell.Item2; i++)
                        for (int j = r; j < cell.Item4; j++)
                            covered[i, j] = true;
                    var o = cell.Item6;
                    var style = o == null ? "" : (o.H != HorizontalAlign.NotSet ? "text-align:" + o.H.ToString().ToLower() + ";" : "")
                        + (o.V != VerticalAlign.NotSet ? "vertical-align:" + o.V.ToString().ToLower() + ";" : "")
                        + (o.Width.IsEmpty ? "" : "width:" + o.Width + ";");
                    writer.Write("<td colspan='" + (cell.Item2 - c) + "' rowspan='" + (cell.Item4 - r) + "'" + (style.Length > 0 ? " style='" + style + "'" : "") + ">");
                    cell.Item5.RenderControl(writer);
                    writer.Write("</td>");
                }
                writer.Write("</tr>");
            }
        }
    }

    public class SimpleLabel : Label
    {
        public SimpleLabel(string text) { Text = text; }
        public SimpleLabel(string text, int width) : this(text) { Width = Unit.Parse(width + "em", CultureInfo.InvariantCulture); }
        public SimpleLabel(string text, HorizontalAlign align) : this(text) { Style["text-align"] = align.ToString().ToLower(); }
    }

    /// <summary>The caption of a field: its LogicName.</summary>
    public class DFLabel : SimpleLabel
    {
        public DFLabel(DFFieldInfo field, int width) : base(field.LogicName, width) { }
    }

    public class DFTextBox : TextBox, IDFInput
    {
        public DFTextBox() { }
        public DFTextBox(DFFieldInfo field) { }
        public object DFValue { get { return Text; } set { Text = DFContainer.Format(value); } }
    }

    /// <summary>Shows a property's value.</summary>
    public class DFValueLabel : Label, IDFInput
    {
        public object DFValue { get { return null; } set { Text = HttpUtility.HtmlEncode(DFContainer.Format(value)); } }
    }

    public class DFCheckBox : CheckBox, IDFInput
    {
        public object DFValue { get { return Checked; } set { Checked = value is bool b && b; } }
    }

    public enum DateInputDefaultTime { Min, Max }

    /// <summary>A date typed as yyyy-MM-dd; with DefaultTime Max its value is the end of that day.</summary>
    public class DateInput : TextBox
    {
        public DateInputDefaultTime DefaultTime { get; set; }

        public DateTime? Value
        {
            get
            {
                if (!DateTime.TryParse(Text, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d))
                    return null;
                return DefaultTime == DateInputDefaultTime.Max && d.TimeOfDay == TimeSpan.Zero ? d.AddDays(1).AddMilliseconds(-1) : d;
            }
        }
    }

    public class DFDateInput : DateInput, IDFInput
    {
        public object DFValue { get { return Value; } set { Text = value is DateTime d ? d.ToString("yyyy-MM-dd") : ""; } }
    }

    /// <summary>A server button; an exception in its Click shows its message.</summary>
    public class TSButton : Button
    {
        public TSButton(string text) { Text = text; }
    }

    public class RedirectTSButton : TSButton
    {
        public RedirectTSButton(string text, string url) : base(text)
        {
            OnClientClick = "location.href=" + HttpUtility.JavaScriptStringEncode(url, true) + ";return false;";
        }
    }

    public class ConfirmLinkButton : LinkButton
    {
        public string PromptString
        {
            set { OnClientClick = "return confirm(" + HttpUtility.JavaScriptStringEncode(value, true) + ");"; }
        }
    }

    public class DFGridButton : LinkButton
    {
        public DFGridButton(int rowID, string text, EventHandler click)
        {
            RowID = rowID;
            Text = text;
            Click += click;
        }

        public int RowID { get; }
    }

    /// <summary>
    /// A choice over a named list: a select of (ID, name) with an empty first item, or, for
    /// remembered inputs, a text input offering them.
    /// </summary>
    public class ChoiceBox : WebControl, IPostBackDataHandler
    {
        readonly string mChoiceName;

        public ChoiceBox(string choiceName) { mChoiceName = choiceName; }

        public bool AutoPostBack { get; set; }
        public bool EnableInputArgument { get; set; }
        public string CodeArgument { get; set; }
        public bool EnableMultiSelection { get; set; }
        internal bool EnableTop { get; set; }
        internal bool ValueIsName { get; set; }

        public event EventHandler SelectedValueChanged;

        public string Value
        {
            get { return (string)ViewState["Value"] ?? ""; }
            set { ViewState["Value"] = value; }
        }

        public string DisplayValue
        {
            get
            {
                if (IsMemo)
                    return Value;
                var item = Items().FirstOrDefault(i => i.Key == Value);
                return item.Key == null ? "" : item.Value;
            }
            set { }
        }

        public bool IsEmpty { get { return string.IsNullOrEmpty(Value); } }

        bool IsMemo { get { return mChoiceName == "Wpf_MemoInputs"; } }

        IEnumerable<KeyValuePair<string, string>> Items()
        {
            var items = ChoiceSource.Items(mChoiceName, CodeArgument);
            return ValueIsName ? items.Select(i => new KeyValuePair<string, string>(i.Value.TrimStart('　'), i.Value)) : items;
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            Page.RegisterRequiresPostBack(this);
        }

        protected override void Render(HtmlTextWriter writer)
        {
            var change = AutoPostBack ? " onchange=\"" + Page.ClientScript.GetPostBackEventReference(this, "") + "\"" : "";
            var style = Width.IsEmpty ? "" : " style='width:" + Width + "'";
            var disabled = Enabled ? "" : " disabled";
            if (IsMemo)
            {
                writer.Write("<input type='text' name='" + UniqueID + "' id='" + ClientID + "' list='" + ClientID + "_list' value='"
                    + HttpUtility.HtmlAttributeEncode(Value) + "'" + style + change + disabled + "/><datalist id='" + ClientID + "_list'>");
                foreach (var i in Items())
                    writer.Write("<option value='" + HttpUtility.HtmlAttributeEncode(i.Value) + "'/>");
                writer.Write("</datalist>");
                return;
            }
            writer.Write("<select name='" + UniqueID + "' id='" + ClientID + "'" + style + change + disabled + "><option value=''>" + (EnableTop ? "（顶级）" : "") + "</option>");
            foreach (var i in Items())
                writer.Write("<option value='" + HttpUtility.HtmlAttributeEncode(i.Key) + "'" + (i.Key == Value ? " selected" : "") + ">" + HttpUtility.HtmlEncode(i.Value) + "</option>");
            writer.Write("</select>");
        }

        public bool LoadPostData(string postDataKey, System.Collections.Specialized.NameValueCollection postCollection)
        {
            var posted = postCollection[postDataKey];
            if (posted == null || posted == Value)
                return false;
            Value = posted;
            return true;
        }

        public void RaisePostDataChangedEvent()
        {
            try
            {
                SelectedValueChanged?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception e) when (!(e is System.Threading.ThreadAbortException))
            {
                AspUtil.Alert(Page, e.Message);
            }
        }
    }

    /// <summary>A choice box bound to an ID property of the object.</summary>
    public class DFChoiceBox : ChoiceBox, IDFInput
    {
        public DFChoiceBox(string choiceName) : base(choiceName) { }

        public bool EnableTopItem { get { return EnableTop; } set { EnableTop = value; } }

        /// <summary>Only feeds a list page's tree filter (GetParentID), not a condition of its own.</summary>
        internal bool TreeFilter;

        public object DFValue { get { return Value; } set { Value = value == null || (value is long l && l == 0) ? "" : Convert.ToString(value, CultureInfo.InvariantCulture); } }
    }

    /// <summary>A drop-down of fixed (value, text) pairs with an empty first item, as a query input.</summary>
    internal class ValueComboBox : DropDownList, IDFInput
    {
        internal ValueComboBox(params string[] valueText)
        {
            Items.Add(new ListItem("", ""));
            for (int i = 0; i < valueText.Length; i += 2)
                Items.Add(new ListItem(valueText[i + 1], valueText[i]));
        }

        public object DFValue { get { return SelectedValue; } set { SelectedValue = Convert.ToString(value); } }
    }

    /// <summary>A text input bound to a property that offers the remembered words of its kind (DataKind) and remembers the ones saved.</summary>
    public class DFMemoInfo : MemoInput, IDFInput
    {
        public object DFValue { get { return Text; } set { Text = DFContainer.Format(value); } }
    }

    /// <summary>A text input that offers the remembered words of its kind (DataKind).</summary>
    public class MemoInput : TextBox
    {
        public string DataKind { get; set; }
        public string Value { get { return Text ?? ""; } }

        protected override void Render(HtmlTextWriter writer)
        {
            Attributes["list"] = ClientID + "_list";
            base.Render(writer);
            writer.Write("<datalist id='" + ClientID + "_list'>");
            foreach (var i in ChoiceSource.Items("Wpf_MemoInputs", DataKind))
                writer.Write("<option value='" + HttpUtility.HtmlAttributeEncode(i.Value) + "'/>");
            writer.Write("</datalist>");
        }
    }

    /// <summary>The remembered inputs of each kind: the words of a saved text, split at spaces and ';'.</summary>
    internal static class MemoList
    {
        static readonly ConditionalWeakTable<object, Dictionary<string, string>> sRead = new ConditionalWeakTable<object, Dictionary<string, string>>();

        /// <summary>A text read from a form into the object, remembered once the object is saved.</summary>
        internal static void Read(object dmo, string kind, string text) { sRead.GetOrCreateValue(dmo)[kind] = text; }

        /// <summary>Remembers the texts read into the object, in the session that saved it.</summary>
        internal static void Saved(object dmo, DmoSession s)
        {
            if (!sRead.TryGetValue(dmo, out var texts))
                return;
            sRead.Remove(dmo);
            foreach (var t in texts)
                foreach (var word in (t.Value ?? "").Split(new[] { ' ', ';' }, StringSplitOptions.RemoveEmptyEntries).Distinct())
                    if (s.Scalar("SELECT 1 FROM Frameworks_MemoInput WHERE Kind = @p0 AND Text = @p1", t.Key, word) == null)
                        s.Insert(new Frameworks_MemoInput { Kind = t.Key, Text = word });
        }
    }

    public static class AspUtil
    {
        public static void Alert(Page page, string message)
        {
            page.ClientScript.RegisterStartupScript(typeof(AspUtil), "alert" + message.GetHashCode(), "alert(" + HttpUtility.JavaScriptStringEncode(message, true) + ");", true);
        }

        /// <summary>Ends the request with a page that shows the message, then opens the url.</summary>
        public static void RedirectAndAlert(Page page, string url, string message)
        {
            var r = page.Response;
            r.Clear();
            r.Write("<html><head><meta charset='utf-8'/></head><body><script>alert(" + HttpUtility.JavaScriptStringEncode(message, true)
                + ");location.href=" + HttpUtility.JavaScriptStringEncode(url, true) + ";</script></body></html>");
            r.End();
        }

        public static void ReloadAndAlert(Page page, string message)
        {
            RedirectAndAlert(page, page.Request.RawUrl, message);
        }

        public static string FormatPlainTextAsHtml(string text)
        {
            return HttpUtility.HtmlEncode(text ?? "").Replace("\r\n", "\n").Replace("\n", "<br/>");
        }
    }

    /// <summary>
    /// The named lists of choice boxes: the framework's own (groups, users, organizations,
    /// departments, remembered inputs), else the business-object class whose LogicName it is.
    /// </summary>
    internal static class ChoiceSource
    {
        internal static List<KeyValuePair<string, string>> Items(string name, string codeArgument)
        {
            using (var s = (DmoSession)Dmo.NewSession())
            {
                switch (name)
                {
                    case "Wpf_Groups": return List(s, typeof(Group), null);
                    case "未停用的操作员": return List(s, typeof(WpfUser), DQCondition.EQ("Available", true));
                    case "操作员": return List(s, typeof(WpfUser), null);
                    case "授权部门全部": return List(s, typeof(Department), null);
                    case "Wpf_MemoInputs": return List(s, typeof(Frameworks_MemoInput), DQCondition.EQ("Kind", codeArgument));
                }
                var type = DmoDatabase.ProjectTypes().FirstOrDefault(t => typeof(Entity).IsAssignableFrom(t)
                    && ((LogicNameAttribute)Attribute.GetCustomAttribute(t, typeof(LogicNameAttribute), false))?.LogicName == name);
                if (type == null)
                    throw new ArgumentException("没有选择列表:" + name);
                return List(s, type, null);
            }
        }

        static List<KeyValuePair<string, string>> List(DmoSession s, Type type, IDQExpression where)
        {
            var q = new DmoQuery(type);
            if (where != null)
                q.Where.Conditions.Add(where);
            bool tree = typeof(TreeBaseInfo).IsAssignableFrom(type);
            if (tree)
                TreeUtil.AddTreeOrderBy(q.OrderBy);
            var props = DmoMeta.Of(type).Props;
            var name = props.ContainsKey("Name") ? props["Name"] : props["Text"];
            return s.ExecuteList(q).Cast<object>().Select(o => new KeyValuePair<string, string>(
                Convert.ToString(props["ID"].GetValue(o)),
                (tree ? TreeUtil.GetTreePrefix(((TreeBaseInfo)o).Depth) : "") + name.GetValue(o))).ToList();
        }
    }
}

namespace FendaVan.WebPluginFramework.Controls
{
    /// <summary>The page's heading.</summary>
    public class PageTitle : Control
    {
        public string Title { get; set; }

        protected override void Render(HtmlTextWriter writer)
        {
            if (!string.IsNullOrEmpty(Title))
                writer.Write("<h1 class='pagetitle'>" + HttpUtility.HtmlEncode(Title) + "</h1>");
        }
    }
}
