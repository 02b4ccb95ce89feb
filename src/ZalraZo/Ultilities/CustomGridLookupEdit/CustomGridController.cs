/*
 * Plugs a custom view into a DevExpress grid and a grid lookup editor. The grid control registers
 * an extra registrator after the built-in ones and makes "CustomGridView" its default view. The
 * registrator builds that view and pairs it with a painter. When a row cell is drawn, the painter
 * passes the view's extra filter text to the cell as its highlight string. The lookup editor
 * subclass uses its own repository item, popup form and key check. A static helper builds small
 * Id/Name tables to bind to such lookups.
 */
using System;
using DevExpress.Data.Selection;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Registrator;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using DevExpress.Utils.Drawing;
using DevExpress.Utils.Paint;
using DevExpress.Utils;
using DevExpress.LookAndFeel;
using System.Windows.Forms;
using DevExpress.XtraGrid.Views.Grid.Drawing;
using DevExpress.XtraEditors.Popup;
using DevExpress.XtraEditors.ViewInfo;
using System.ComponentModel;
using System.Data;

namespace ZalraZo.Ultilities.CustomGridLookupEdit
{
    public class CustomGridControl : DevExpress.XtraGrid.GridControl
    {
        protected override void RegisterAvailableViewsCore(InfoCollection collection)
        {
            base.RegisterAvailableViewsCore(collection);
            // Added after the base registrations so that the name used by CreateDefaultView can be
            // resolved.
            collection.Add(new CustomGridInfoRegistrator());
        }
        protected override BaseView CreateDefaultView()
        {
            // The view is looked up by name, so this string must equal the registrator's ViewName.
            return CreateView("CustomGridView");
        }
    }
    public class CustomGridPainter : GridPainter
    {
        public CustomGridPainter(GridView view) : base(view) { }
        /// <summary>
        /// The cast throws InvalidCastException if the painter is given any other view type.
        /// </summary>
        public new virtual CustomGridView View { get { return (CustomGridView)base.View; } }

        protected override void DrawRowCell(GridViewDrawArgs e, GridCellInfo cell)
        {
            // Contains-matching highlights the filter text wherever it occurs in the cell text,
            // not only at its start.
            cell.ViewInfo.MatchedStringUseContains = true;
            cell.ViewInfo.MatchedString = View.GetExtraFilterText;
            cell.State = GridRowCellState.Dirty;//paint lại Highlight filter text.
            // Appearance is refreshed after the state change and before base drawing, so this
            // paint uses the new highlight settings.
            e.ViewInfo.UpdateCellAppearance(cell);
            base.DrawRowCell(e, cell);
        }
    }
    public class CustomGridInfoRegistrator : GridInfoRegistrator
    {
        public override BaseViewPainter CreatePainter(BaseView view)
        {
            // With `as`, a view that is not a GridView reaches the base constructor as null.
            return new CustomGridPainter(view as GridView);
        }
        public override string ViewName { get { return "CustomGridView"; } }
        public override BaseView CreateView(DevExpress.XtraGrid.GridControl grid)
        {
            CustomGridView view = new CustomGridView();
            // The view is tied to the grid before it is returned to the grid for use.
            view.SetGridControlAccessMetod(grid);
            return view;
        }
    }
    public class CustomGridLookUpEdit : DevExpress.XtraEditors.GridLookUpEdit
    {
        /// <summary>
        /// The static constructor runs once, before the type is first used, so the repository item
        /// is registered before any editor is built.
        /// </summary>
        static CustomGridLookUpEdit() { RepositoryItemCustomGridLookUpEdit.RegisterCustomGridLookUpEdit(); }
        public override string EditorTypeName { get { return "CustomGridLookUpEdit"; } }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public new RepositoryItemCustomGridLookUpEdit Properties { get { return base.Properties as RepositoryItemCustomGridLookUpEdit; } }

        protected override PopupBaseForm CreatePopupForm()
        {
            return new MyGridLookUpPopupForm(this);
        }

        public override bool IsNeededKey(KeyEventArgs e)
        {
            // The decision comes from the repository item; a null Properties makes this throw
            // NullReferenceException.
            return Properties.IsNeededKey(e.KeyData);
        }
    }

    public static class GridLookUpEditDataSource
    {
        /// <summary>
        /// Every call builds a new table, so a caller can change its copy without affecting other
        /// callers.
        /// </summary>
        public static DataTable GetDataSource()
        {
            DataTable dtSource = new DataTable();

            dtSource.Columns.Add(new DataColumn("Id", typeof(byte)));
            dtSource.Columns.Add(new DataColumn("Name", typeof(String)));

            // The byte casts match the Id column type. Ids run 0, 1, … in row order.
            dtSource.Rows.Add((byte)0
                , "Tạm ngưng sử dụng");
            dtSource.Rows.Add((byte)1
                , "Đang sử dụng");
            return dtSource;

        }
        public static DataTable GetDataSourceObjectFinancials()
        {
            DataTable dtSource = new DataTable();

            dtSource.Columns.Add(new DataColumn("Id", typeof(byte)));
            dtSource.Columns.Add(new DataColumn("Name", typeof(String)));

            dtSource.Rows.Add((byte)0
                , "Nguồn chi");
            dtSource.Rows.Add((byte)1
                , "Nguồn Thu");
            return dtSource;

        }

        /// <summary>
        /// Same layout as the other builders, with three rows (Ids 0 to 2).
        /// </summary>
        public static DataTable GetDataSourceObjectOTT()
        {
            DataTable dtSource = new DataTable();

            dtSource.Columns.Add(new DataColumn("Id", typeof(byte)));
            dtSource.Columns.Add(new DataColumn("Name", typeof(String)));

            dtSource.Rows.Add((byte)0
                , "Gọi điện");
            dtSource.Rows.Add((byte)1
                , "Tin nhắn SMS");
            dtSource.Rows.Add((byte)2
                , "Tin nhắn Online");
            return dtSource;

        }

        /// <summary>
        /// Same layout, with six rows (Ids 0 to 5).
        /// </summary>
        public static DataTable GetDataSourceObjectCareType()
        {
            DataTable dtSource = new DataTable();

            dtSource.Columns.Add(new DataColumn("Id", typeof(byte)));
            dtSource.Columns.Add(new DataColumn("Name", typeof(String)));

            dtSource.Rows.Add((byte)0
                , "Đang điều trị");
            dtSource.Rows.Add((byte)1
                , "Sau điều trị");
            dtSource.Rows.Add((byte)2
                , "Nhắc lịch hẹn bác sĩ");
            dtSource.Rows.Add((byte)3
                , "Nhắc lịch hẹn định kỳ");
            dtSource.Rows.Add((byte)4
                , "Đặt lịch hẹn nhưng không đến");
            dtSource.Rows.Add((byte)5
                , "Đến khám nhưng không làm dịch vụ");
            return dtSource;

        }
    }
}
