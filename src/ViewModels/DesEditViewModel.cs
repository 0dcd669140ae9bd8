/*
 * Backs a dialog that edits one destination together with its postcode list. Id must be set, or
 * left null for a new destination, before the grid's Loaded command runs. Loaded keeps the
 * DataGrid and calls Query, which fills Data with the destination's fields as a dictionary and
 * PostCodeData with a table of postcode and type-label rows. The paste, add-row and delete-row
 * commands edit PostCodeData through that grid, so they need Loaded to have run first. Save turns
 * the table rows back into numeric types and sends everything as JSON to an add or update
 * endpoint, chosen by whether Data holds an ID. It closes the dialog on success.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Common.Utils;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;

namespace Common.Price.ViewModels
{
    /// <summary>
    /// 目的地编辑模型
    /// </summary>
    public class DesEditViewModel : NotificationObject
    {
        /// <summary>
        /// 编辑权限
        /// </summary>
        private bool _isDisplayM;
        /// <summary>
        /// 编辑授权
        /// </summary>
        private string _desAuth;
        /// <summary>
        /// 目的地ID
        /// </summary>
        private int? _id;
        /// <summary>
        /// 数据网格
        /// </summary>
        private DataGrid _dataGrid;
        /// <summary>
        /// 邮编数据
        /// </summary>
        private DataTable _postCodeData;

        /// <summary>
        /// 保存
        /// </summary>
        public DelegateCommand<Window> SaveCommand { get; private set; }

        /// <summary>
        /// 取消
        /// </summary>
        public DelegateCommand<Window> CancelCommand { get; private set; }

        /// <summary>
        /// 加载
        /// </summary>
        public DelegateCommand<DataGrid> LoadedCommand { get; private set; }

        /// <summary>
        /// 按键
        /// </summary>
        public DelegateCommand KeyDownPasteCommand { get; private set; }

        /// <summary>
        /// 删除行
        /// </summary>
        public DelegateCommand DeleteRowCommand { get; private set; }

        /// <summary>
        /// 添加行
        /// </summary>
        public DelegateCommand AddRowCommand { get; private set; }

        /// <summary>
        /// 编辑权限
        /// </summary>
        public bool IsDisplayM
        {
            get
            {
                return this._isDisplayM;
            }
            set
            {
                this._isDisplayM = value;
                RaisePropertyChanged("IsDisplayM");
            }
        }

        /// <summary>
        /// 编辑授权
        /// </summary>
        public string DesAuth
        {
            get
            {
                return this._desAuth;
            }
            set
            {
                this._desAuth = value;
                RaisePropertyChanged("DesAuth");
            }
        }

        /// <summary>
        /// 目的地ID
        /// </summary>
        public int? Id
        {
            get
            {
                return this._id;
            }
            set
            {
                this._id = value;
                RaisePropertyChanged("Id");
            }
        }

        /// <summary>
        /// 邮编数据
        /// </summary>
        public DataTable PostCodeData
        {
            get
            {
                return this._postCodeData;
            }
            // Query replaces the whole table here; later paste, add and delete change this same
            // table in place without raising PostCodeData again.
            set
            {
                this._postCodeData = value;
                RaisePropertyChanged("PostCodeData");
            }
        }

        /// <summary>
        /// 目的地数据
        /// </summary>
        private Dictionary<string, object> _data = new Dictionary<string, object>();

        /// <summary>
        /// 目的地数据
        /// </summary>
        public Dictionary<string, object> Data
        {
            get
            {
                return this._data;
            }
            // Only replacing the whole dictionary raises a notification; changes to single entries
            // raise nothing from this class.
            set
            {
                this._data = value;
                RaisePropertyChanged("Data");
            }
        }

        /// <summary>
        /// 目的地编辑模型
        /// </summary>
        public DesEditViewModel()
        {
           
            //编辑权限
            if (UserPermition.HasPermition("W_Des"))
            {
                // Set once at construction: Visible with the W_Des code, otherwise Collapsed. Both
                // strings match Visibility member names, so a binding to a Visibility property can
                // convert them.
                this.DesAuth = "Visible";
            }
            else
            {
                this.DesAuth = "Collapsed";
            }

            //命令
            LoadedCommand = new DelegateCommand<DataGrid>(Loaded);
            // Save and Cancel take the dialog window as their command parameter, so the view must
            // pass it; Loaded takes the DataGrid.
            SaveCommand = new DelegateCommand<Window>(Save);
            CancelCommand = new DelegateCommand<Window>(Cancel);
            KeyDownPasteCommand = new DelegateCommand(KeyDownPaste);
            DeleteRowCommand = new DelegateCommand(DeleteRow);
            AddRowCommand = new DelegateCommand(AddRow);
        }

        /// <summary>
        /// 加载
        /// </summary>
        /// <param name="dg"></param>
        public void Loaded(DataGrid dg)
        {
            // The grid is kept for paste and delete, which read its selected cells and its column
            // order.
            _dataGrid = dg;
            Query();
        }

        /// <summary>
        /// 查询
        /// </summary>
        public void Query()
        {
            try
            {
                // The alias column joins the destination's own alias with its entries in
                // t_des_alias, separated by ' | ', leaving out any entry equal to the own alias
                // when case is ignored. Example: own alias 'AB' with entries 'ab' and 'CD' gives
                // 'AB | CD'.
                string sql1 = @"
                                 select t.id,
                                       t.name,
                                       t.code,
                                       t.postcode_expression,
                                       t.phone_expression,
                                       t.memo,
                                       t.create_user,
                                       t.create_date,
                                       t.modify_user,
                                       t.modify_date,
                                       t.region,
                                       t.status,
                                       (select count(t3.postcode)
                                          from t_des_postcode t3
                                         where t3.des_id = t.id) as postcode_count,
                                       (case
                                         when t.alias is null then
                                          tmp.alias
                                         else
                                          t.alias || ' | ' || tmp.alias
                                       end) alias
                                  from t_des t
                                  left join (select t1.des_id,
                                                    listagg(t1.alias, ' | ') within group(order by des_id) as alias
                                               from t_des_alias t1
                                              inner join t_des t2
                                                 on t1.des_id = t2.id
                                              where t2.alias is null or upper(t1.alias) != upper(t2.alias)
                                              group by des_id) tmp
                                    on t.id = tmp.des_id
                                 where t.id = ? "  ;

                // Save reads these entries back by the upper-case keys ID, REGION, CODE, NAME,
                // POSTCODE_EXPRESSION, PHONE_EXPRESSION and ALIAS.
                Data = DataAccess.DataRequest.QueryDictionary(sql1, new object[] { Id}, true);


                string sql2;
                // With no Id or no loaded row, a query that matches nothing still returns an empty
                // table with the POSTCODE and POSTCODETYPE columns, so the grid gets the same
                // schema to edit.
                if (Id.HasValue && Data != null)
                {
                    // Type codes 1 and 2 become text labels for display, and Save maps the same
                    // labels back, so both places must change together.
                    sql2 = string.Format("select t.postcode,decode(t.type,1,'正常',2,'偏远','') postCodeType from t_des_postcode t where t.des_id={0}", Id);
                }
                else
                {
                    sql2 = "select t.postcode,decode(t.type,1,'正常',2,'偏远','') postCodeType from t_des_postcode t where 1!=1";
                }
                PostCodeData = DataAccess.DataRequest.Query(sql2, DataColumnUtils.IsSelectedDefaultFalse, true);
            }
            catch (Exception ex)
            {
                // An error in either statement is shown here, and any property not yet assigned
                // keeps its earlier value.
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 保存
        /// </summary>
        /// <param name="win"></param>
        public void Save(Window win)
        {
            var postCodeList = new List<object>();
            // Every row is sent, including one with an empty postcode. The type stays null when
            // the postcode is empty or the label is neither of the two known labels.
            if (PostCodeData.Rows.Count > 0)
            {
                foreach (DataRow item in PostCodeData.Rows)
                {
                    int? postCodeType = null;
                    if (!string.IsNullOrEmpty(item["POSTCODE"].Convert<string>()))
                    {
                        switch (item["POSTCODETYPE"].Convert<string>())
                        {
                            case "正常":
                                postCodeType = 1;
                                break;
                            case "偏远":
                                postCodeType = 2;
                                break;
                        }
                    }
                    var postCodes = new
                    {
                        desId = Id,
                        postCode = item["POSTCODE"].Convert<string>(),
                        type = postCodeType
                    };
                    postCodeList.Add(postCodes);
                }
            }

            // desId on each postcode entry comes from Id, while the destination id comes from
            // Data["ID"], which also decides add versus update below. Every key read here must
            // exist in Data, because the dictionary indexer throws on a missing key.
            var query = new
            {
                id = Data["ID"].Convert<int?>(),
                region = Data["REGION"].Convert<string>(),
                code = Data["CODE"].Convert<string>(),
                name = Data["NAME"].Convert<string>(),
                postCodeExpression = Data["POSTCODE_EXPRESSION"].Convert<string>(),
                phoneExpression = Data["PHONE_EXPRESSION"].Convert<string>(),
                alias = Data["ALIAS"].Convert<string>(),
                postCodeOrCities = postCodeList
            };

            // An empty name stops the save before any request is made.
            if (string.IsNullOrEmpty(query.name))
            {
                MessageBox.Show(Common.Price.Data.Language.Get("Lang.Alert.Required", "Lang.Name"));
                return;
            }

            string json = JsonConvert.SerializeObject(query);
            if (!query.id.HasValue)
            {
                // Only new destinations also reject a name made only of whitespace; an update
                // sends such a name unchanged.
                if (string.IsNullOrWhiteSpace(query.name))
                {
                    MessageBox.Show(Common.Price.Data.Language.Get("Lang.Alert.Required", "Lang.Name"));
                    return;
                }
                // Add and update differ only in endpoint. A result whose Status is not exactly
                // "success" shows its Message after the failure text.
                var result = DataAccess.DataRequest.Post<int?>("/des/add", json, 300000);
                if (result.Status == "success")
                {
                    Toast.Show(Common.Price.Data.Language.Get("Lang.SaveSuccess"));
                    // Setting DialogResult closes a window shown with ShowDialog and hands true to
                    // the caller.
                    win.DialogResult = true;
                }
                else
                {
                    MessageBox.Show(Common.Price.Data.Language.Get("Lang.SaveFailed") + " " + result.Message);
                }
            }
            else
            {
                var result = DataAccess.DataRequest.Post<int?>("/des/update", json, 300000);
                if (result.Status == "success")
                {
                    Toast.Show(Common.Price.Data.Language.Get("Lang.SaveSuccess"));
                    win.DialogResult = true;
                }
                else
                {
                    MessageBox.Show(Common.Price.Data.Language.Get("Lang.SaveFailed") + " " + result.Message);
                }
            }
        }

        /// <summary>
        /// 取消
        /// </summary>
        /// <param name="win"></param>
        public void Cancel(Window win)
        {
            // Closes without saving; edits already made stay in this view model's Data and
            // PostCodeData objects.
            win.Close();
        }

        /// <summary>
        /// 按键粘贴
        /// </summary>
        public void KeyDownPaste()
        {
            // Moves each table column to the display position of the grid column bound to it
            // through SortMemberPath, so a pasted value's column index matches what the user sees.
            // Grid columns with no matching table column are skipped.
            var dgcs = _dataGrid.Columns;
            foreach (var item in dgcs)
            {
                foreach (DataColumn dc in PostCodeData.Columns)
                {
                    if (dc.ColumnName == item.SortMemberPath)
                    {
                        dc.SetOrdinal(item.DisplayIndex);
                        break;
                    }
                }
            }
            var pasteData = GetExcelPaste();
            if (pasteData != null)
            {
                int row = 0;
                int col = 0;
                // Pasting starts at the first selected cell, or at row 0, column 0 when nothing is
                // selected.
                var cs = _dataGrid.SelectedCells;
                if (cs.Count > 0)
                {
                    var cell = cs[0];
                    row = PostCodeData.Rows.IndexOf((cell.Item as DataRowView).Row);
                    col = cell.Column.DisplayIndex;
                }
                // Example: with the first selected cell at row 2, column 0 of a three-row table,
                // two pasted lines of two values each fill columns 0 and 1 of row 2. A new row 3
                // is then appended and filled.
                for (int i = 0; i < pasteData.Count; i++)
                {
                    if (row >= PostCodeData.Rows.Count)
                    {
                        // Rows past the end of the table are appended one at a time as the paste
                        // lines run beyond it.
                        PostCodeData.Rows.Add(PostCodeData.NewRow());
                    }
                    var c = col;
                    for (int j = 0; j < pasteData[i].Length; j++)
                    {
                        try
                        {
                            // Values beyond the last table column are dropped for that line.
                            if (c >= PostCodeData.Columns.Count)
                            {
                                break;
                            }
                            // Trim also removes the carriage return left at the end of each line
                            // by the line-feed split.
                            PostCodeData.Rows[row][c] = pasteData[i][j].Trim();
                            c++;
                        }
                        catch (Exception ex)
                        {
                            // A value the column rejects is reported and its column skipped, so the
                            // next value still lands in its own column.
                            MessageBox.Show(ex.Message);
                            c++;
                        }
                    }
                    row++;
                }
            }
        }

        /// <summary>
        /// 获取Excel粘贴
        /// </summary>
        /// <returns></returns>
        public List<string[]> GetExcelPaste()
        {
            try
            {
                // A clipboard error is shown and treated as nothing to paste, as is empty text.
                string txt = Clipboard.GetText();
                if (string.IsNullOrEmpty(txt)) return null;
                // Trimming the whole text drops the newline a spreadsheet adds after its last row,
                // so no empty trailing line is pasted. Lines are split on line feed only and cells
                // on tab, so rows may have different cell counts.
                var rows = txt.Trim().Split('\n');
                var data = new List<string[]>();
                for (int i = 0; i < rows.Length; i++)
                {
                    var cols = rows[i].Split('\t');
                    data.Add(cols);
                }
                return data;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// 删除行
        /// </summary>
        public void DeleteRow()
        {
            // A set is used because several selected cells can belong to one row, and each row
            // must be removed only once.
            var rows = new HashSet<DataRow>();
            var cells = _dataGrid.SelectedCells;
            foreach (var item in cells)
            {
                var dr = (item.Item as DataRowView).Row;
                if (!rows.Contains(dr))
                {
                    rows.Add(dr);
                }
            }
            foreach (var item in rows)
            {
                // Rows.Remove takes the row out of the table entirely, so it is absent from the
                // rows the next Save sends.
                PostCodeData.Rows.Remove(item);
            }
        }

        /// <summary>
        /// 添加行
        /// </summary>
        public void AddRow()
        {
            var row = PostCodeData.NewRow();
            // Requires the table to have an IsSelected column, since the DataRow indexer throws on
            // an unknown column name.
            row["IsSelected"] = false;
            PostCodeData.Rows.Add(row);
        }

    }
}
