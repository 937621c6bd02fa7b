/*
 * Builds the control-settings DataTable used by CtrolProperty, and rebuilds one step's table from
 * the current list of controls. The schema has four string columns and the three boolean
 * SettingColumns, keyed on StepID and CtrlName. The rebuild makes one row per control with default
 * settings, then copies the three settings from the old table's first live row with the same
 * control name.
 */
using System;
using System.Data;

namespace WorkFlowDefinition
{
    /// <summary>
    /// 控件设置表的建立与整理
    /// </summary>
    public static class DatabaseManager
    {
        #region Column names
        public const string TableName = "ComponetSetting";
        public const string StepID = "StepID";
        public const string StepName = "StepName";
        public const string CtrlName = "CtrlName";
        public const string CtrlCaption = "CtrlCaption";
        /// <summary>
        /// 设置列：可见、可编辑、必填
        /// </summary>
        public static readonly string[] SettingColumns = { "Visible", "Editable", "Required" };
        #endregion

        /// <summary>
        /// 建立空的控件设置表：步骤编号、步骤名称、控件名称、控件标题及各设置列
        /// </summary>
        public static DataTable CreateComponetSettingTable()
        {
            DataTable dt = new DataTable(TableName);
            dt.Columns.Add(StepID, typeof(string)).Caption = "步骤编号";
            dt.Columns.Add(StepName, typeof(string)).Caption = "步骤名称";
            dt.Columns.Add(CtrlName, typeof(string)).Caption = "控件名称";
            dt.Columns.Add(CtrlCaption, typeof(string)).Caption = "控件标题";
            dt.Columns.Add(SettingColumns[0], typeof(bool)).Caption = "可见";
            dt.Columns.Add(SettingColumns[1], typeof(bool)).Caption = "可编辑";
            dt.Columns.Add(SettingColumns[2], typeof(bool)).Caption = "必填";
            // The composite key allows only one row per control within a step; adding a duplicate
            // pair makes Rows.Add throw ConstraintException.
            dt.PrimaryKey = new DataColumn[] { dt.Columns[StepID], dt.Columns[CtrlName] };
            return dt;
        }

        /// <summary>
        /// 为一个步骤生成每个控件一行的设置表，沿用propTable中该控件已有的设置
        /// </summary>
        /// <param name="items">[0]控件名称，[1]控件标题</param>
        /// <param name="propTable">步骤原有的设置表，可为null</param>
        public static DataTable FixStepComponetSettingTable(string[][] items, DataTable propTable, string nodeId, string name)
        {
            DataTable dt = CreateComponetSettingTable();
            // items[0] sets the row count, and items[1] must be at least as long. Controls missing
            // from items drop out of the new table, and new controls get the defaults.
            for (int i = 0; i < items[0].Length; i++)
            {
                DataRow row = dt.NewRow();
                row[StepID] = nodeId;
                row[StepName] = name;
                row[CtrlName] = items[0][i];
                row[CtrlCaption] = items[1][i];
                // 默认：可见、可编辑、非必填
                row[SettingColumns[0]] = true;
                row[SettingColumns[1]] = true;
                row[SettingColumns[2]] = false;
                if (propTable != null)
                {
                    foreach (DataRow old in propTable.Rows)
                    {
                        // Deleted rows are skipped because reading their fields throws. Only
                        // CtrlName is matched, since propTable is taken to be this step's own
                        // table.
                        if (old.RowState != DataRowState.Deleted && (string)old[CtrlName] == items[0][i])
                        {
                            foreach (string col in SettingColumns)
                            {
                                row[col] = old[col];
                            }
                            // Only the first matching old row is used.
                            break;
                        }
                    }
                }
                // A name repeated in items[0] would repeat the (StepID, CtrlName) key and make
                // this Add throw.
                dt.Rows.Add(row);
            }
            return dt;
        }
    }
}
