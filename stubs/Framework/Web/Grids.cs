// Stand-in for the maker's grids: the browse grid that runs a query and links its rows, and the
// edit grid over a collection of child objects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using FendaVan.WebControls2.Collections;
using Forks.EnterpriseServices.DataForm;
using Forks.EnterpriseServices.DomainObjects2;
using Forks.EnterpriseServices.DomainObjects2.DQuery;

namespace FendaVan.Web.Pages.DFDataTableEditors
{
    /// <summary>The data source of a grid that runs its query directly.</summary>
    public class DFDataTableEditor { }
}

namespace FendaVan.WebControls2
{
    public enum GridLayout { Default, AutomaticTwoColumns }

    public abstract class DFBrowseGridColumnBase
    {
        internal abstract string Caption(DFInfo info);
        internal abstract void Fill(DFBrowseGrid grid, DFDataRow row, TableCell cell, int rowIndex);
    }

    /// <summary>Shows one property; the grid's first such column links to the detail page.</summary>
    public class DFBrowseGridColumn : DFBrowseGridColumnBase
    {
        internal readonly string Property;
        public DFBrowseGridColumn(string property) { Property = property; }

        internal override string Caption(DFInfo info) { return info.Fields[Property].LogicName; }

        internal override void Fill(DFBrowseGrid grid, DFDataRow row, TableCell cell, int rowIndex)
        {
            var text = HttpUtility.HtmlEncode(DFContainer.Format(row[Property]));
            bool link = grid.DetailPage != null && grid.LinkColumn == this;
            cell.Text = link ? "<a href='" + HttpUtility.HtmlAttributeEncode(grid.DetailPage + "?ID=" + row["ID"]) + "'>" + (text.Length > 0 ? text : "(" + row["ID"] + ")") + "</a>" : text;
        }
    }

    /// <summary>Shows every selected column but the ID.</summary>
    public class DFBrowseGridAutoColumn : DFBrowseGridColumnBase
    {
        internal override string Caption(DFInfo info) { return null; }
        internal override void Fill(DFBrowseGrid grid, DFDataRow row, TableCell cell, int rowIndex) { }
    }

    public class DFComputeEventArgs : EventArgs
    {
        public DFDataRow Row { get; internal set; }
        public object Result { get; set; }
    }

    public class DFComputeBrowseGridColumn : DFBrowseGridColumnBase
    {
        readonly string mCaption;
        readonly EventHandler<DFComputeEventArgs> mCompute;

        public DFComputeBrowseGridColumn(string caption, EventHandler<DFComputeEventArgs> compute)
        {
            mCaption = caption;
            mCompute = compute;
        }

        internal override string Caption(DFInfo info) { return mCaption; }

        internal override void Fill(DFBrowseGrid grid, DFDataRow row, TableCell cell, int rowIndex)
        {
            var e = new DFComputeEventArgs { Row = row };
            mCompute(grid, e);
            cell.Text = HttpUtility.HtmlEncode(DFContainer.Format(e.Result));
        }
    }

    public delegate void DFBrowseGridCustomExtColumnHandler(DFDataRow row, TableCell cell, int rowIndex);

    public class DFBrowseGridCustomExtColumn : DFBrowseGridColumnBase
    {
        readonly DFBrowseGridCustomExtColumnHandler mRender;
        public DFBrowseGridCustomExtColumn(DFBrowseGridCustomExtColumnHandler render) { mRender = render; }
        internal override string Caption(DFInfo info) { return ""; }
        internal override void Fill(DFBrowseGrid grid, DFDataRow row, TableCell cell, int rowIndex) { mRender(row, cell, rowIndex); }
    }

    public class DFBrowseGridColumnCollection : List<DFBrowseGridColumnBase> { }

    public class DFGridDataTable
    {
        public List<DFDataRow> Rows { get; } = new List<DFDataRow>();
        internal List<string> Columns = new List<string>();
    }

    public class DFGridData
    {
        internal DFGridData(DFGridDataTable data) { Data = data; }
        public DFGridDataTable Data { get; }
    }

    /// <summary>
    /// Runs its Query at DataBind, selecting besides the query's columns the ID and each column's
    /// property, and keeps the rows across postbacks so that row controls raise their events.
    /// </summary>
    public class DFBrowseGrid : WebControl, INamingContainer
    {
        public DFBrowseGrid(object dataSource) : base(HtmlTextWriterTag.Div) { }

        public string DetailPage { get; set; }
        public DFBrowseGridColumnCollection Columns { get; } = new DFBrowseGridColumnCollection();
        /// <summary>Kept in the server's cache between postbacks, so that a later DataBind runs it again.</summary>
        public DQueryDom Query
        {
            get { return ViewState["Query"] is string key ? (DQueryDom)HttpRuntime.Cache[key] : null; }
            set
            {
                var key = "DFBrowseGrid." + Guid.NewGuid().ToString("N");
                HttpRuntime.Cache.Insert(key, value, null, System.Web.Caching.Cache.NoAbsoluteExpiration, TimeSpan.FromHours(1));
                ViewState["Query"] = key;
            }
        }
        public GridLayout GridLayout { get; set; }
        public bool AllowPaging { get; set; } = true;

        DFGridDataTable Data
        {
            get
            {
                var data = new DFGridDataTable { Columns = ((string[])ViewState["Columns"] ?? new string[0]).ToList() };
                foreach (var values in (object[][])ViewState["Rows"] ?? new object[0][])
                {
                    var row = new DFDataRow();
                    for (int i = 0; i < values.Length; i++)
                        row.Values[data.Columns[i]] = values[i];
                    data.Rows.Add(row);
                }
                return data;
            }
            set
            {
                ViewState["Columns"] = value.Columns.ToArray();
                ViewState["Rows"] = value.Rows.Select(r => value.Columns.Select(c => r[c]).ToArray()).ToArray();
            }
        }

        public DFGridData CurrentData { get { return new DFGridData(Data); } }

        internal DFBrowseGridColumn LinkColumn;

        public override void DataBind()
        {
            var query = Query;
            if (query != null)
            {
                var names = query.Columns.Select(c => c.Property).ToList();
                if (names.Count > 0)
                    foreach (var p in new[] { "ID" }.Concat(Columns.OfType<DFBrowseGridColumn>().Select(c => c.Property)))
                        if (!names.Contains(p))
                        {
                            query.Columns.Add(DQSelectColumn.Field(p));
                            names.Add(p);
                        }
                var data = new DFGridDataTable();
                using (var s = (DmoSession)Dmo.NewSession())
                {
                    var rows = s.Rows(query, new List<Type>());
                    data.Columns = query.Columns.Count > 0 ? query.Columns.Select(c => c.Property).ToList() : DmoMeta.Of(query.From.RootSource.Alias.Type).LoadNames.ToList();
                    foreach (var r in rows)
                    {
                        var row = new DFDataRow();
                        for (int i = 0; i < data.Columns.Count; i++)
                            row.Values[data.Columns[i]] = r[i];
                        data.Rows.Add(row);
                    }
                }
                Data = data;
            }
            ChildControlsCreated = false;
            EnsureChildControls();
        }

        protected override void LoadViewState(object savedState)
        {
            base.LoadViewState(savedState);
            ChildControlsCreated = false;
        }

        protected override void CreateChildControls()
        {
            Controls.Clear();
            var data = Data;
            var query = Query;
            var info = query != null ? new DFInfo(query.From.RootSource.Alias.Type) : null;
            var columns = Columns.SelectMany(c => c is DFBrowseGridAutoColumn
                ? data.Columns.Where(n => n != "ID").Select(n => (DFBrowseGridColumnBase)new DFBrowseGridColumn(n))
                : new[] { c }).ToList();
            LinkColumn = columns.OfType<DFBrowseGridColumn>().FirstOrDefault();
            var table = new Table { CssClass = "grid", Width = Unit.Percentage(100) };
            var head = new TableHeaderRow();
            foreach (var c in columns)
                head.Cells.Add(new TableHeaderCell { Text = info == null ? "" : HttpUtility.HtmlEncode(c.Caption(info)) });
            table.Rows.Add(head);
            for (int i = 0; i < data.Rows.Count; i++)
            {
                var tr = new TableRow();
                table.Rows.Add(tr);
                foreach (var c in columns)
                {
                    var cell = new TableCell();
                    tr.Cells.Add(cell);
                    c.Fill(this, data.Rows[i], cell, i);
                }
            }
            Controls.Add(table);
        }
    }

    public class DFEditGridColumn
    {
        internal readonly string Property;
        public DFEditGridColumn(string property) { Property = property; }
        internal virtual Control CreateInput() { return null; }
    }

    public class DFEditGridColumn<TInput> : DFEditGridColumn where TInput : Control, IDFInput, new()
    {
        public DFEditGridColumn(string property) : base(property) { }
        internal override Control CreateInput() { return new TInput(); }
    }

    public class DFEditGridColumnCollection : List<DFEditGridColumn> { }

    /// <summary>Edits the editor's collection: a row per item, an input per editable column, a delete link per row.</summary>
    public class DFEditGrid : WebControl, INamingContainer
    {
        readonly IDFCollectionEditor mEditor;

        public DFEditGrid(IDFCollectionEditor editor) : base(HtmlTextWriterTag.Div) { mEditor = editor; }

        public bool DFGridSetEnabled { get; set; }
        public DFEditGridColumnCollection Columns { get; } = new DFEditGridColumnCollection();

        readonly List<List<Control>> mInputs = new List<List<Control>>();

        /// <summary>Copies the posted inputs back into the collection's items.</summary>
        public void GetFromUI()
        {
            EnsureChildControls();
            var items = mEditor.Items.ToList();
            for (int i = 0; i < mInputs.Count && i < items.Count; i++)
                for (int j = 0; j < Columns.Count; j++)
                    if (mInputs[i][j] is IDFInput input && !(input is DFValueLabel))
                        items[i].GetType().GetProperty(Columns[j].Property).SetValue(items[i], DFContainer.Parse(input.DFValue, items[i].GetType().GetProperty(Columns[j].Property).PropertyType));
        }

        public override void DataBind()
        {
            ChildControlsCreated = false;
            EnsureChildControls();
        }

        protected override void CreateChildControls()
        {
            Controls.Clear();
            mInputs.Clear();
            var items = mEditor.Items.ToList();
            var info = new DFInfo(mEditor.ItemType);
            var table = new Table { CssClass = "grid" };
            var head = new TableHeaderRow();
            foreach (var c in Columns)
                head.Cells.Add(new TableHeaderCell { Text = HttpUtility.HtmlEncode(info.Fields[c.Property].LogicName) });
            head.Cells.Add(new TableHeaderCell());
            table.Rows.Add(head);
            for (int i = 0; i < items.Count; i++)
            {
                var item = items[i];
                var tr = new TableRow();
                table.Rows.Add(tr);
                var inputs = new List<Control>();
                foreach (var c in Columns)
                {
                    var cell = new TableCell();
                    tr.Cells.Add(cell);
                    var input = c.CreateInput();
                    var field = info.Fields[c.Property];
                    if (input == null || !mEditor.IsEditable(field, item))
                        input = new DFValueLabel();
                    ((IDFInput)input).DFValue = field.Property.GetValue(item);
                    cell.Controls.Add(input);
                    inputs.Add(input);
                }
                mInputs.Add(inputs);
                var del = new TableCell();
                tr.Cells.Add(del);
                if (mEditor.CanDelete(item))
                {
                    var index = i;
                    var link = new LinkButton { Text = "删除" };
                    link.Click += (s, e) =>
                    {
                        GetFromUI();
                        mEditor.Remove(mEditor.Items.ElementAt(index));
                        DataBind();
                    };
                    del.Controls.Add(link);
                }
            }
            Controls.Add(table);
        }
    }
}

namespace FendaVan.WebControls2.Collections
{
    public interface IDFCollectionEditor
    {
        Type ItemType { get; }
        IEnumerable<object> Items { get; }
        bool IsEditable(DFFieldInfo field, object item);
        bool CanDelete(object item);
        void Remove(object item);
    }

    /// <summary>Edits the collection that the function returns each time (the page's object may be replaced after a postback).</summary>
    public class DFCollectionEditor<T> : IDFCollectionEditor
    {
        readonly Func<DmoCollection<T>> mGet;

        public DFCollectionEditor(Func<DmoCollection<T>> getCollection) { mGet = getCollection; }

        public Func<bool> AllowDeletionFunc { get; set; }
        public Func<T, bool> CanDeleteFunc { get; set; }
        public Func<DFFieldInfo, T, bool> IsEditableFunc { get; set; }

        Type IDFCollectionEditor.ItemType { get { return typeof(T); } }
        IEnumerable<object> IDFCollectionEditor.Items { get { return mGet().Cast<object>(); } }
        bool IDFCollectionEditor.IsEditable(DFFieldInfo field, object item) { return IsEditableFunc == null || IsEditableFunc(field, (T)item); }
        bool IDFCollectionEditor.CanDelete(object item) { return (AllowDeletionFunc == null || AllowDeletionFunc()) && (CanDeleteFunc == null || CanDeleteFunc((T)item)); }
        void IDFCollectionEditor.Remove(object item) { mGet().Remove((T)item); }
    }
}
