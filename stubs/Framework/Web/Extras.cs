// Stand-in for the maker's framework: the HTML editor and HTML form input, the auto-layout
// panel, the electronic-form sheet (a plain one that computes no formulas) and its viewer.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using FendaVan.WebControls2;
using Forks.EnterpriseServices.DataForm;
using Forks.EnterpriseServices.DomainObjects2;

namespace FendaVan.Web.Pages.WebControls
{
    /// <summary>Edits HTML text (a plain text area).</summary>
    public class HtmlEditor : WebControl, IPostBackDataHandler
    {
        public string Text { get { return (string)ViewState["Text"] ?? ""; } set { ViewState["Text"] = value; } }
        public bool ReadOnly { get; set; }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<textarea name='" + UniqueID + "' id='" + ClientID + "' style='width:" + (Width.IsEmpty ? Unit.Pixel(500) : Width) + ";height:"
                + (Height.IsEmpty ? Unit.Pixel(300) : Height) + "'" + (ReadOnly ? " readonly" : "") + ">" + HttpUtility.HtmlEncode(Text) + "</textarea>");
        }

        public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            if (postCollection[postDataKey] != null && !ReadOnly)
                Text = postCollection[postDataKey];
            return false;
        }

        public void RaisePostDataChangedEvent() { }
    }

    /// <summary>
    /// Shows HTML whose fields are named cf1, cf2, ... as a form; on a postback it puts the posted
    /// values into that HTML (Text) and into a read-only copy with the values in place of the fields (ResultText).
    /// </summary>
    public class HtmlInput : WebControl, IPostBackDataHandler
    {
        static readonly Regex Field = new Regex(@"<input\b[^>]*>|<textarea\b[^>]*>.*?</textarea>|<select\b[^>]*>.*?</select>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        static readonly Regex Name = new Regex(@"\sname\s*=\s*[""']?(cf\d+)[""']?", RegexOptions.IgnoreCase);
        static readonly Regex Box = new Regex(@"^<input\b[^>]*\stype\s*=\s*[""']?(checkbox|radio)\b", RegexOptions.IgnoreCase);
        static readonly Regex Checked = new Regex(@"\schecked(\s*=\s*(""[^""]*""|'[^']*'|[^\s>/]+))?(?=[\s/>])", RegexOptions.IgnoreCase);

        public string Text { get { return (string)ViewState["Text"] ?? ""; } set { ViewState["Text"] = value; } }
        public string ResultText { get { return (string)ViewState["Result"] ?? ""; } set { ViewState["Result"] = value; } }
        public bool ReadOnly { get; set; }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            Page.RegisterRequiresPostBack(this);
        }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<div id='" + ClientID + "'>" + (ReadOnly ? ResultText : Name.Replace(Text, m => " name=\"" + UniqueID + "$" + m.Groups[1].Value + "\"")) + "</div>");
        }

        public bool LoadPostData(string postDataKey, NameValueCollection post)
        {
            if (ReadOnly)
                return false;
            Text = Field.Replace(Text, m =>
            {
                var name = Name.Match(m.Value);
                if (!name.Success)
                    return m.Value;
                var key = UniqueID + "$" + name.Groups[1].Value;
                if (Box.IsMatch(m.Value))
                {
                    // A check box or radio button is checked exactly when its value was posted.
                    var box = Checked.Replace(m.Value, "");
                    return (post.GetValues(key) ?? new string[0]).Contains(Value(box)) ? WithAttribute(box, " checked=\"checked\"") : box;
                }
                var v = post[key];
                if (v == null)
                    return m.Value;
                var enc = HttpUtility.HtmlAttributeEncode(v);
                if (m.Value.StartsWith("<textarea", StringComparison.OrdinalIgnoreCase))
                    return Regex.Replace(m.Value, @"(<textarea\b[^>]*>).*?(</textarea>)", x => x.Groups[1].Value + HttpUtility.HtmlEncode(v) + x.Groups[2].Value, RegexOptions.IgnoreCase | RegexOptions.Singleline);
                if (m.Value.StartsWith("<select", StringComparison.OrdinalIgnoreCase))
                    return Regex.Replace(Regex.Replace(m.Value, @"\sselected(=""selected"")?", ""), @"<option\b([^>]*value=[""']" + Regex.Escape(v) + "[\"'])", "<option selected$1", RegexOptions.IgnoreCase);
                var noValue = Regex.Replace(m.Value, @"\svalue\s*=\s*(""[^""]*""|'[^']*'|[^\s>/]+)", "", RegexOptions.IgnoreCase);
                return WithAttribute(noValue, " value=\"" + enc + "\"");
            });
            ResultText = Field.Replace(Text, m => Name.IsMatch(m.Value) ? "<span class='value'>" + HttpUtility.HtmlEncode(FieldValue(m.Value)) + "</span>" : m.Value);
            return false;
        }

        /// <summary>The tag with the attribute added before its closing "/>" or ">".</summary>
        static string WithAttribute(string tag, string attribute)
        {
            return tag.Insert(tag.EndsWith("/>") ? tag.Length - 2 : tag.Length - 1, attribute);
        }

        static string FieldValue(string field)
        {
            if (field.StartsWith("<textarea", StringComparison.OrdinalIgnoreCase))
                return HttpUtility.HtmlDecode(Regex.Match(field, @"<textarea\b[^>]*>(.*?)</textarea>", RegexOptions.IgnoreCase | RegexOptions.Singleline).Groups[1].Value);
            if (field.StartsWith("<select", StringComparison.OrdinalIgnoreCase))
                return HttpUtility.HtmlDecode(Regex.Match(field, @"<option\b[^>]*selected[^>]*>(.*?)</option>", RegexOptions.IgnoreCase | RegexOptions.Singleline).Groups[1].Value);
            return Box.IsMatch(field) && !Checked.IsMatch(field) ? "" : Value(field);
        }

        /// <summary>The value attribute; a check box or radio button without one posts "on".</summary>
        static string Value(string field)
        {
            var v = Regex.Match(field, @"\svalue\s*=\s*(""([^""]*)""|'([^']*)'|([^\s>/]+))", RegexOptions.IgnoreCase);
            return v.Success ? HttpUtility.HtmlDecode(v.Groups[2].Value + v.Groups[3].Value + v.Groups[4].Value) : Box.IsMatch(field) ? "on" : "";
        }

        public void RaisePostDataChangedEvent() { }
    }

    public class AutoLayoutFieldConfig
    {
        internal string Property;
        public int InputWidth { get; set; }
        public int ColSpan { get; set; }
        public TableLayoutOption InputLayoutOption { get; } = new TableLayoutOption(HorizontalAlign.Left, VerticalAlign.Top);
    }

    public class AutoLayoutConfig
    {
        internal readonly List<AutoLayoutFieldConfig> Fields = new List<AutoLayoutFieldConfig>();
        public bool Expand { get; set; }
        public int DefaultLabelWidth { get; set; } = 4;
        public int Cols { get; set; } = 2;

        public AutoLayoutFieldConfig Add(string property)
        {
            var f = new AutoLayoutFieldConfig { Property = property, ColSpan = 2 };
            Fields.Add(f);
            return f;
        }
    }

    /// <summary>Lays the configured fields out as caption and input, Cols cells to a row; a field without its own input gets a text box, or a value label when it is not stored.</summary>
    public class CustomLayoutPanel
    {
        readonly DFInfo mInfo;
        readonly Dictionary<string, Control> mInputs = new Dictionary<string, Control>();

        public CustomLayoutPanel(string caption, DFInfo dfInfo) { mInfo = dfInfo; }

        public AutoLayoutConfig Config { get; set; } = new AutoLayoutConfig();

        public void Add(string property, Control input) { mInputs[property] = input; }

        public Control CreateLayout()
        {
            int cols = Math.Max(Config.Cols, 2), row = 0, col = 0;
            var table = new TableLayoutPanel(cols, Config.Fields.Count);
            foreach (var f in Config.Fields)
            {
                int span = Math.Min(Math.Max(f.ColSpan, 2), cols);
                if (col + span > cols)
                {
                    row++;
                    col = 0;
                }
                if (!mInputs.TryGetValue(f.Property, out var input))
                {
                    var stored = DmoMeta.Of(mInfo.Type).IsColumn(f.Property);
                    mInputs[f.Property] = input = stored ? (Control)new DFTextBox() : new DFValueLabel();
                }
                if (f.InputWidth > 0 && input is WebControl w)
                    w.Width = Unit.Pixel(f.InputWidth);
                table.Add(col, col + 1, row, row + 1, new DFLabel(mInfo.Fields[f.Property], Config.DefaultLabelWidth));
                table.Add(col + 1, col + span, row, row + 1, input, f.InputLayoutOption);
                col += span;
            }
            return table;
        }

        public void AutoAddToDFContainer(DFContainer container)
        {
            foreach (var i in mInputs)
                container.Add(i.Value, i.Key);
        }
    }
}

namespace Forks.EnterpriseServices.Calc
{
    [Serializable]
    public class SheetGlobal
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();
        public object this[string name] { get { return Values.TryGetValue(name, out var v) ? v : null; } set { Values[name] = value; } }
    }

    /// <summary>
    /// A plain sheet that computes no formulas: rows of tab-separated cells, where [] is an input
    /// cell, {name} shows Global[name] after ReCalc, and anything else is text.
    /// </summary>
    [Serializable]
    public class Sheet
    {
        internal List<string[]> Rows = new List<string[]>();
        internal List<string> Values = new List<string>();
        internal Dictionary<string, string> Shown = new Dictionary<string, string>();

        public SheetGlobal Global { get; } = new SheetGlobal();

        public static Sheet FromTemplate(string templateText)
        {
            var sheet = new Sheet();
            foreach (var line in (templateText ?? "").Replace("\r", "").Split('\n'))
                if (line.Length > 0)
                    sheet.Rows.Add(line.Split('\t'));
            sheet.Values = sheet.Rows.SelectMany(r => r).Where(IsInput).Select(c => "").ToList();
            return sheet;
        }

        internal static bool IsInput(string cell) { return cell.Trim() == "[]"; }

        internal static string Name(string cell)
        {
            var t = cell.Trim();
            return t.Length > 2 && t[0] == '{' && t[t.Length - 1] == '}' ? t.Substring(1, t.Length - 2) : null;
        }

        /// <summary>The text a cell shows (an input cell's value, a named cell's computed value).</summary>
        internal string Text(string cell, ref int input)
        {
            if (IsInput(cell))
                return Values[input++];
            var name = Name(cell);
            return name == null ? cell : Shown.TryGetValue(name, out var v) ? v : "";
        }

        internal void ReCalc()
        {
            Shown = Global.Values.ToDictionary(g => g.Key, g => DFContainer.Format(g.Value));
        }

        public void SaveValues(TextWriter writer)
        {
            foreach (var v in Values)
                writer.WriteLine(v);
        }

        public void RestoreValues(TextReader reader)
        {
            for (int i = 0; i < Values.Count; i++)
                Values[i] = reader.ReadLine() ?? "";
        }
    }
}

namespace FendaVan.WebControls2
{
    using Forks.EnterpriseServices.Calc;

    /// <summary>Shows a sheet as a table with an input for each input cell; keeps it across postbacks with the typed values.</summary>
    public class SheetViewer : WebControl, IPostBackDataHandler
    {
        /// <summary>The sheet shown; an empty one until one is set.</summary>
        public Sheet Sheet { get { return (Sheet)ViewState["Sheet"] ?? Sheet.FromTemplate(""); } set { ViewState["Sheet"] = value; } }
        public bool ReadOnly { get; set; }

        public void ReCalc()
        {
            Sheet.ReCalc();
            Sheet = Sheet;
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            Page.RegisterRequiresPostBack(this);
        }

        protected override void Render(HtmlTextWriter writer)
        {
            var sheet = Sheet;
            int input = 0;
            writer.Write("<table class='sheet' border='1'>");
            foreach (var row in sheet.Rows)
            {
                writer.Write("<tr>");
                foreach (var cell in row)
                {
                    bool isInput = Sheet.IsInput(cell);
                    int index = input;
                    var text = HttpUtility.HtmlEncode(sheet.Text(cell, ref input));
                    writer.Write("<td>" + (isInput ? "<input name='" + UniqueID + "$" + index + "' value='" + text + "'" + (ReadOnly ? " readonly" : "") + "/>" : text) + "</td>");
                }
                writer.Write("</tr>");
            }
            writer.Write("</table>");
        }

        public bool LoadPostData(string postDataKey, NameValueCollection post)
        {
            var sheet = Sheet;
            if (ReadOnly)
                return false;
            for (int i = 0; i < sheet.Values.Count; i++)
                if (post[UniqueID + "$" + i] != null)
                    sheet.Values[i] = post[UniqueID + "$" + i];
            Sheet = sheet;
            return false;
        }

        public void RaisePostDataChangedEvent() { }
    }

    /// <summary>Sends a sheet as an Excel (.xls) download.</summary>
    public class ExcelExporter : Control
    {
        public void Export(Sheet sheet, string fileName)
        {
            var book = new NPOI.HSSF.UserModel.HSSFWorkbook();
            var ws = book.CreateSheet("Sheet1");
            int input = 0;
            for (int r = 0; r < sheet.Rows.Count; r++)
            {
                var row = ws.CreateRow(r);
                for (int c = 0; c < sheet.Rows[r].Length; c++)
                    row.CreateCell(c).SetCellValue(sheet.Text(sheet.Rows[r][c], ref input));
            }
            var data = new MemoryStream();
            book.Write(data);
            var response = HttpContext.Current.Response;
            response.Clear();
            response.ContentType = "application/vnd.ms-excel";
            response.AppendHeader("Content-Disposition", "attachment; filename=" + HttpUtility.UrlEncode(fileName));
            response.BinaryWrite(data.ToArray());
            response.End();
        }
    }
}
