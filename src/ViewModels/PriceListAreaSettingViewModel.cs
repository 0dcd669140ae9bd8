/*
 * Edits the area rows of one price list, whose key is held in Id. Query loads that price list's
 * t_area rows on a background worker into Data, which the grid shows, and into SaveData, so Search
 * can filter into a copy and later restore the loaded table. Add, Import and grid edits change
 * Data. Save and Delete send the selected rows to the server one at a time and gather failures
 * into one message. Row, Des, Status and the destination lists follow the grid's current row. Id
 * must be set and Query run before any command that reads Data.
 */
using Common.Export;
using Common.Offices;
using Common.Price.Data;
using Common.Price.Models;
using Common.Utils;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Microsoft.Win32;
using MessageBox = System.Windows.MessageBox;

namespace Common.Price.ViewModels
{
    public class PriceListAreaSettingViewModel : NotificationObject
    {
        /// <summary>
        /// Looked up from DataAccess on every use, so whichever request object DataAccess holds at
        /// call time is the one queried and posted to.
        /// </summary>
        private static Common.DataRequest DataRequest => DataAccess.DataRequest;

        /// <summary>
        /// Set true while the Query worker runs, and false when it completes or fails.
        /// </summary>
        private bool _isLoading = false;
        private bool _isEditable = true;
        /// <summary>
        /// Starts at 1, the same status that Add and Import give new rows; PriceSelect replaces it
        /// with the current row's STATUS.
        /// </summary>
        private int? _status = 1;
        private int? _volumetricMethod;
        #region 
        public DelegateCommand QueryCommand { get; private set; }
        public DelegateCommand AddCommand { get; private set; }
        public DelegateCommand SaveCommand { get; private set; }
        public DelegateCommand DeleteCommand { get; private set; }
        public DelegateCommand SelectDesCommand { get; private set; }
        public DelegateCommand UpdateCommand { get; private set; }
        public DelegateCommand PriceSelectedCommand { get; private set; }
        public DelegateCommand ImportCommand { get; private set; }
        public DelegateCommand ExportCommand { get; private set; }
        public DelegateCommand DownloadTemplateCommand { get; private set; }
        public DelegateCommand SelectStatusCommand { get; private set; }
        #endregion
        #region 属性
        public Action<string> SearchAction { get; set; }

        /// <summary>
        /// 体积法
        /// </summary>
        public int? VolumetricMethod { get { return _volumetricMethod; } set { _volumetricMethod = value; RaisePropertyChanged("VolumetricMethod"); } }
        /// <summary>
        /// Price list key. Query filters t_area by it, Save sends it as priceId and uses it in the
        /// existence check, and Delete does nothing while it is 0.
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        private string _name;
        public string Name
        {
            get { return _name; }
            set { _name = value; RaisePropertyChanged("Name"); }
        }
        /// <summary>
        /// 计价是否正在加载数据
        /// </summary>
        public bool IsLoading
        {
            get
            {
                return _isLoading;
            }
            set
            {
                _isLoading = value;
                RaisePropertyChanged("IsLoading");
            }
        }
        private DataTable _data;
        /// <summary>
        /// Table bound to the grid. Search, Import and the Query callback replace it, while Add,
        /// Import and Delete change its rows in place.
        /// </summary>
        public DataTable Data
        {
            get
            {
                return _data;
            }
            set
            {
                _data = value;
                RaisePropertyChanged("Data");
            }
        }
        /// <summary>
        /// Unfiltered table kept for Search. Query gives it the very table it gives Data, so edits
        /// made before a search are still there when an empty search restores it.
        /// </summary>
        private DataTable _saveData;
        public DataTable SaveData
        {
            get
            {
                return _saveData;
            }
            set
            {
                _saveData = value;
                RaisePropertyChanged("SaveData");
            }
        }
        private DataRowView _row;
        /// <summary>
        /// Current grid row. Setting it copies the row's VOLUMETRIC_METHOD into VolumetricMethod
        /// and also raises Editable, which is computed from Row and would not refresh otherwise.
        /// </summary>
        public DataRowView Row
        {
            get
            {
                return _row;
            }
            set
            {
                _row = value;

                // A null row leaves VolumetricMethod at its last value.
                if (_row != null)
                {
                    VolumetricMethod = Converter.Convert<int?>(_row["VOLUMETRIC_METHOD"]);
                }
                RaisePropertyChanged("Row");
                RaisePropertyChanged("Editable");
            }
        }

        /// <summary>
        /// 是否可编辑
        /// </summary>
        public bool Editable
        {
            get
            {
                // True whenever a row is current, apart from IsEditable, which PriceSelect sets
                // from the row's PRICE_ID.
                return Row != null;
            }
        }

        /// <summary>
        /// Destination list shown in the drop-down; SelectDes replaces it with lists filtered from
        /// SaveDataDes.
        /// </summary>
        private IList<DestinationModel> _dataDes;
        /// <summary>
        /// 显示目的地数据
        /// </summary>
        public IList<DestinationModel> DataDes { get { return _dataDes; } set { _dataDes = value; RaisePropertyChanged("DataDes"); } }

        /// <summary>
        /// Full destination list from Destination. SelectDes filters from it and falls back to it
        /// when Des is blank.
        /// </summary>
        private IList<DestinationModel> _saveDataDes;
        /// <summary>
        /// 保存目的地数据
        /// </summary>
        public IList<DestinationModel> SaveDataDes { get { return _saveDataDes; } set { _saveDataDes = value; RaisePropertyChanged("SaveDataDes"); } }
        private bool _isDropDownOpen;
        /// <summary>
        /// 目的地下列列表
        /// </summary>
        public bool IsDropDownOpen
        {
            get
            {
                return _isDropDownOpen;
            }

            set
            {
                _isDropDownOpen = value;
                RaisePropertyChanged("IsDropDownOpen");
            }
        }
        private string _des;
        /// <summary>
        /// 目的地
        /// </summary>
        public string Des
        {
            get
            {
                // Reading Des has a side effect. When the text is non-empty and a row is current,
                // it is written into that row's NAME. So a binding re-reading after a change
                // notification, and SelectDes, both push the typed destination into the grid.
                if (!string.IsNullOrEmpty(_des))
                {
                    if (Row != null)
                    {
                        Row["NAME"] = _des;
                    }
                }
                return _des;
            }
            set
            {
                _des = value;
                RaisePropertyChanged("Des");
            }
        }


        /// <summary>
        /// 是否可编辑
        /// </summary>
        public bool IsEditable
        {
            get
            {
                // PriceSelect sets this false once the current row carries a PRICE_ID, and true
                // otherwise.
                return _isEditable;
            }
            set
            {
                _isEditable = value;
                RaisePropertyChanged("IsEditable");
            }
        }

        /// <summary>
        /// Status chosen for the current row; PriceSelect loads it from the row and SelectStatus
        /// writes it back.
        /// </summary>
        public int? Status
        {
            get
            {
                return _status;
            }
            set
            {
                _status = value;
                RaisePropertyChanged("Status");
            }
        }
        #endregion
        /// <summary>
        /// Fills both destination lists with separate ProvideValue calls and binds each command to
        /// its method. It also exposes Search through SearchAction so a view can pass in its search
        /// text.
        /// </summary>
        public PriceListAreaSettingViewModel()
        {
            SaveDataDes = new Destination().ProvideValue();
            DataDes = new Destination().ProvideValue();
            QueryCommand = new DelegateCommand(Query);
            AddCommand = new DelegateCommand(Add);
            SaveCommand = new DelegateCommand(Save);
            DeleteCommand = new DelegateCommand(Delete);
            SelectDesCommand = new DelegateCommand(SelectDes);
            PriceSelectedCommand = new DelegateCommand(PriceSelect);
            ExportCommand = new DelegateCommand(Export);
            ImportCommand = new DelegateCommand(Import);
            DownloadTemplateCommand = new DelegateCommand(DownloadTemplate);
            SelectStatusCommand = new DelegateCommand(SelectStatus);
            SearchAction = Search;
        }

        /// <summary>
        /// 查询
        /// </summary>
        public void Query()
        {
            // Left-joins t_des by name. is_valid is 1 when a destination with the same name exists
            // and 0 otherwise, and a discount of null or 0 comes back as null. The single
            // placeholder takes Id.
            string sql = @"
                select t.area_id,
                       t.status,
                       t.name,
                       t.charged_mark,
                       t.estimated_time,
                       t.weight_limit,
                       t.length_limit,
                       t.volume_limit,
                       t.description,
                       t.price_id,
                       t2.code,
                      t.VOLUMETRIC_METHOD,
                       (case when t2.id is null then 0 else 1 end) as is_valid,
                                   (case
                                     when t.discount is null or t.discount = 0 then
                                      null
                                     else
                                      t.discount
                                   end) as discount
                  from t_area t
                  left join t_des t2
                    on t.name = t2.name
                 where t.price_id = ?
                ";
            // Runs the query off the UI thread. RunWorkerCompleted is raised on the thread that
            // called RunWorkerAsync, so when Query starts from the UI, the grid and message box
            // are updated there.
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (sender, e) =>
            {
                IsLoading = true;
                e.Result = DataRequest.Query(sql,new object[] { Id }, DataColumnUtils.IsSelectedDefaultFalse,true);
            };
            // On error, Data and SaveData keep their previous tables and only the loading flag is
            // cleared.
            worker.RunWorkerCompleted += (sender, e) =>
            {
                if (e.Error != null)
                {
                    IsLoading = false;
                    MessageBox.Show(e.Error.Message);
                    return;
                }
                // Both properties receive the same table object, not two copies.
                Data = e.Result as DataTable;
                SaveData = e.Result as DataTable;
                IsLoading = false;
            };
            worker.RunWorkerAsync();

        }


        /// <summary>
        /// 查询
        /// </summary>
        public void Search(string str)
        {
            // An empty or null string restores SaveData. Any other text builds a new table with
            // Data's schema, holding copies of the matching rows' values, so edits to the filtered
            // rows do not reach SaveData.
            if (!string.IsNullOrEmpty(str))
            {
                DataTable dt = Data.Clone();
                // A row matches when NAME contains the text as typed, or CODE contains it
                // upper-cased and trimmed; for example " ab" matches NAME "x ab" or CODE "AB1".
                // Because it filters Data, not SaveData, a second search narrows the previous
                // result.
                IEnumerable<DataRow> queryrow = Data.AsEnumerable().Where(a => a["NAME"].ToString().Contains(str) || a["CODE"].ToString().Contains(str.ToUpper().Trim()));
                foreach (var v in queryrow)
                {
                    dt.Rows.Add(v.ItemArray);
                }
                Data = dt;
            }
            else
            {
                Data = SaveData;
            }
        }

        /// <summary>
        /// 保存
        /// </summary>
        public void Save()
        {
            // Only rows whose IsSelected text parses as true are saved, so each row needs an
            // IsSelected value that bool.Parse accepts. With none selected, the user is asked to
            // check the data.
            var result = Data.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
            string Message = "";
            if (result.Count > 0)
            {
                foreach (DataRow row in result)
                {
                    // The property names of this anonymous object become the JSON keys sent to the
                    // server, so renaming one changes the payload.
                    var param = new
                    {
                        areaId = Converter.Convert<int?>(row["AREA_ID"]),
                        name = Converter.Convert<string>(row["NAME"]),
                        status = Converter.Convert<string>(row["STATUS"]),
                        estimatedTime = Converter.Convert<string>(row["ESTIMATED_TIME"]),
                        weightLimit = Converter.Convert<decimal?>(row["WEIGHT_LIMIT"]),
                        lengthLimit = Converter.Convert<decimal?>(row["LENGTH_LIMIT"]),
                        volumeLimit = Converter.Convert<decimal?>(row["VOLUME_LIMIT"]),
                        priceId = Id,
                        description = Converter.Convert<string>(row["DESCRIPTION"]),
                        chargedMark = Converter.Convert<string>(row["CHARGED_MARK"]),
                        discount = Converter.Convert<decimal?>(row["DISCOUNT"]),
                        volumetricMethod = Converter.Convert<int?>(row["VOLUMETRIC_METHOD"])


                    };
                    // A row missing NAME, AREA_ID (null or 0) or both adds one line per missing
                    // field and is skipped, while later rows are still processed.
                    if (string.IsNullOrWhiteSpace(param.name))
                    {
                        Message += Common.Price.Data.Language.Get("Lang.Alert.Required", "Lang.Des") + "\r\n";
                    }
                    if (param.areaId == 0 || param.areaId == null)
                    {
                        Message += Common.Price.Data.Language.Get("Lang.Alert.Required", "Lang.Partition") + "\r\n";
                    }
                    if (string.IsNullOrWhiteSpace(param.name) || param.areaId == 0 || param.areaId == null)
                    {
                        continue;
                    }

                    // Both endpoints receive a JSON array, here holding only this one row.
                    IList<object> list = new List<object>();
                    list.Add(param);
                    string sql = "select * from t_area a where a.name=? and a.price_id=?";
                    // Existence is checked per row by name within this price list. Any match sends
                    // the row to /area/update, and no match sends it to /area/addBatch.
                    DataTable dtCheck = DataRequest.Query(sql, new object[] { param.name, Id }, DataColumnUtils.IsSelectedDefaultFalse, true);
                    if (dtCheck.Rows.Count > 0)
                    {
                        //记录存在，做更新
                        try
                        {
                            // The third argument to Post is 60000 * 5, that is 300000.
                            string strJson = JsonConvert.SerializeObject(list);
                            var result2 = DataRequest.Post<int?>("/area/update", strJson, 60000 * 5);
                            // Only the exact status text "success" counts. Any other status
                            // appends the name and server message, and exceptions from the post
                            // are recorded the same way so the loop goes on to the next row.
                            if (result2.Status == "success")
                            {
                            }
                            else
                            {
                                Message += param.name + result2.Message + "\r\n";
                            }
                        }
                        catch (Exception ex)
                        {
                            Message += param.name + ex.Message + "\r\n";
                        }
                    }
                    else
                    {
                        //插入
                        try
                        {
                            string strJson = JsonConvert.SerializeObject(list);
                            var result2 = DataRequest.Post<int?>("/area/addBatch", strJson, 60000 * 5);
                            if (result2.Status == "success")
                            {
                            }
                            else
                            {
                                Message += param.name + result2.Message + "\r\n";
                            }
                        }
                        catch (Exception ex)
                        {
                            Message += param.name + ex.Message + "\r\n";
                        }
                    }

                }


                // Any collected message is shown, and Save returns before the toast and Query, so
                // rows already saved in this pass are not reloaded. With no message, the table is
                // queried again.
                if (!string.IsNullOrEmpty(Message))
                {
                    MessageBox.Show(Message);
                    return;
                }
                Toast.Show(Common.Price.Data.Language.Get("Lang.SaveSuccess"));
                Query();
            }
            else
            {
                MessageBox.Show(Common.Price.Data.Language.Get("Lang.PleaseCheckTheData"));
            }
        }

        /// <summary>
        /// 基础价格编号选择事件
        /// </summary>
        public void PriceSelect()
        {
            // Does nothing without a current row.
            if (Row != null)
            {
                Des = Converter.Convert<string>(Row["NAME"]);
                Status = Converter.Convert<int?>(Row["STATUS"]);
                // Rows that already carry a PRICE_ID are locked (IsEditable false); rows without
                // one stay editable.
                if (Converter.Convert<int?>(Row["PRICE_ID"]) != null)
                {

                    IsEditable = false;

                }
                else
                {
                    IsEditable = true;
                }
            }
        }

        /// <summary>
        /// 导入
        /// </summary>
        public void Import()
        {
            // Messages for unknown destinations collect here and are shown together at the end.
            string Message = string.Empty;
            OpenFileDialog file = new OpenFileDialog();
            file.Filter = "Excel文件|*.xls;*.xlsx";
            if (file.ShowDialog() == true)
            {
                // The current rows are cleared as soon as a file is chosen, before the workbook is
                // read.
                Data.Rows.Clear();

                // Maps each column header text to a table column. The headers come from the same
                // language keys that DownloadTemplate and Export write, so a downloaded template
                // imports back onto the right columns.
                Dictionary<string, string> columns = new Dictionary<string, string>();
                columns.Add(Common.Price.Data.Language.Get("Lang.Des"), "NAME"); columns.Add(Common.Price.Data.Language.Get("Lang.Partition"), "AREA_ID"); columns.Add(Common.Price.Data.Language.Get("Lang.ExpectArrivalTime"), "ESTIMATED_TIME"); columns.Add(Common.Price.Data.Language.Get("Lang.LimitWeight"), "WEIGHT_LIMIT");
                columns.Add(Common.Price.Data.Language.Get("Lang.LimitLength"), "LENGTH_LIMIT"); columns.Add(Common.Price.Data.Language.Get("Lang.LimitVolume"), "VOLUME_LIMIT"); columns.Add(Common.Price.Data.Language.Get("Lang.Instructions"), "DESCRIPTION"); columns.Add(Common.Price.Data.Language.Get("Lang.Discount"), "DISCOUNT");
                columns.Add(Common.Price.Data.Language.Get("Lang.IsPowered"), "CHARGED_MARK");
                columns.Add(Common.Price.Data.Language.Get("Lang.BubbleCountingMethod"), "VOLUMETRIC_METHOD");
                // IsSelected, STATUS and PRICE_ID are listed under fixed header texts, with
                // PRICE_ID under an empty one.
                columns.Add("IsSelected", "IsSelected");
                columns.Add("STATUS", "STATUS");
                columns.Add("", "PRICE_ID");
                DataTable dt = ExcelHelper.ExcelToTable(file.FileName, columns, "");
                try
                {
                    // Data becomes an empty copy of the imported table's schema, so only rows that
                    // pass the destination check below reach the grid; SaveData still holds the
                    // last queried table.
                    Data = dt.Clone();
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        // Every imported row gets status 1, the same as Add.
                        dt.Rows[i]["STATUS"] = 1;
                        string Name = string.Empty;

                        // A blank NAME is looked up as an empty string. Other names are trimmed
                        // before the lookup, though the error message quotes the untrimmed text.
                        if (!string.IsNullOrWhiteSpace(dt.Rows[i]["NAME"].ToString()))
                        {
                            Name = dt.Rows[i]["NAME"].ToString().Trim();
                        }
                        string sql = @"
                                                select 
                                                t.id,
                                                t.name
                                                from t_des t 
                                                where
                                                t.status = 1 and t.name=? order by t.name asc";
                        // Checks the name against destinations with status 1. A null NAME entry in
                        // the result means no match, so the row is reported and left out.
                        var result = DataRequest.QueryDictionary(sql, new object[] { Name }, true);
                        if (result["NAME"] == null)
                        {
                            Message += string.Format(dt.Rows[i]["NAME"].ToString() + ":" + Common.Price.Data.Language.Get("Lang.Alert.NotExist", "Lang.Des") + "\r\n");
                        }
                        else
                        {
                            Data.Rows.Add(dt.Rows[i].ItemArray);
                        }
                    }

                    // Collected messages are thrown so the catch shows them after the ExcelError
                    // text; rows already added stay in Data.
                    if (!string.IsNullOrEmpty(Message))
                    {
                        throw new Exception(Message);
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(Common.Price.Data.Language.Get("Lang.ExcelError") + ex.Message);
                }
            }
        }

        /// <summary>
        /// 导出
        /// </summary>
        public void Export()
        {
            // Without loaded data nothing is exported; a loaded but empty table still opens the
            // export window.
            if (Data == null)
            {
                MessageBox.Show(Common.Price.Data.Language.Get("Lang.Tips.DataRequired"));
                return;
            }
            // Ten columns, with the same headers and order as DownloadTemplate and the import
            // mapping.
            List<ExcelGridTextColumn> list_columns = new List<ExcelGridTextColumn>();
            ///添加要生成excel的列
            list_columns.Add(new ExcelGridTextColumn(Common.Price.Data.Language.Get("Lang.Des"), "NAME"));
            list_columns.Add(new ExcelGridTextColumn(Common.Price.Data.Language.Get("Lang.Partition"), "AREA_ID"));
            list_columns.Add(new ExcelGridTextColumn(Common.Price.Data.Language.Get("Lang.ExpectArrivalTime"), "ESTIMATED_TIME"));
            list_columns.Add(new ExcelGridTextColumn(Common.Price.Data.Language.Get("Lang.LimitWeight"), "WEIGHT_LIMIT"));
            list_columns.Add(new ExcelGridTextColumn(Common.Price.Data.Language.Get("Lang.LimitLength"), "LENGTH_LIMIT"));
            list_columns.Add(new ExcelGridTextColumn(Common.Price.Data.Language.Get("Lang.LimitVolume"), "VOLUME_LIMIT"));
            list_columns.Add(new ExcelGridTextColumn(Common.Price.Data.Language.Get("Lang.Instructions"), "DESCRIPTION"));
            list_columns.Add(new ExcelGridTextColumn(Common.Price.Data.Language.Get("Lang.Discount"), "DISCOUNT"));
            list_columns.Add(new ExcelGridTextColumn(Common.Price.Data.Language.Get("Lang.IsPowered"), "CHARGED_MARK"));
            list_columns.Add(new ExcelGridTextColumn(Common.Price.Data.Language.Get("Lang.BubbleCountingMethod"), "VOLUMETRIC_METHOD"));
            ///弹出窗口，可以进行导出操作
            ExportWindow export = new ExportWindow();
            ///绑定数据
            (export.DataContext as ExportViewModel).DataSouce = Data;
            (export.DataContext as ExportViewModel).Columns = list_columns;
            (export.DataContext as ExportViewModel).Name = Common.Price.Data.Language.Get("Lang.SetPartition");
            // The window receives the Data table itself, not a copy, and Show opens it without
            // waiting for it to close.
            export.Show();
        }

        /// <summary>
        /// 下载模版
        /// </summary>
        public void DownloadTemplate()
        {
            // Builds the same column list as Export, with no rows, and passes it to ExportUtils
            // under the area template name.
            List<ExcelGridTextColumn> list_columns = new List<ExcelGridTextColumn>();
            ///添加要生成excel的列
            list_columns.Add(new ExcelGridTextColumn(Common.Price.Data.Language.Get("Lang.Des"), "NAME"));
            list_columns.Add(new ExcelGridTextColumn(Common.Price.Data.Language.Get("Lang.Partition"), "AREA_ID"));
            list_columns.Add(new ExcelGridTextColumn(Common.Price.Data.Language.Get("Lang.ExpectArrivalTime"), "ESTIMATED_TIME"));
            list_columns.Add(new ExcelGridTextColumn(Common.Price.Data.Language.Get("Lang.LimitWeight"), "WEIGHT_LIMIT"));
            list_columns.Add(new ExcelGridTextColumn(Common.Price.Data.Language.Get("Lang.LimitLength"), "LENGTH_LIMIT"));
            list_columns.Add(new ExcelGridTextColumn(Common.Price.Data.Language.Get("Lang.LimitVolume"), "VOLUME_LIMIT"));
            list_columns.Add(new ExcelGridTextColumn(Common.Price.Data.Language.Get("Lang.Instructions"), "DESCRIPTION"));
            list_columns.Add(new ExcelGridTextColumn(Common.Price.Data.Language.Get("Lang.Discount"), "DISCOUNT"));
            list_columns.Add(new ExcelGridTextColumn(Common.Price.Data.Language.Get("Lang.IsPowered"), "CHARGED_MARK"));
            list_columns.Add(new ExcelGridTextColumn(Common.Price.Data.Language.Get("Lang.BubbleCountingMethod"), "VOLUMETRIC_METHOD"));
            ExportUtils.DownloadTemplate(list_columns, Common.Price.Data.Language.Get("Lang.AreaTemplate"));
        }

        /// <summary>
        /// 选择状态事件
        /// </summary>
        public void SelectStatus()
        {
            // Needs a current row; writes the chosen Status into its STATUS column.
            Row["STATUS"] = Status;
        }

        /// <summary>
        /// 添加
        /// </summary>
        public void Add()
        {
            // Adds a row with status 1 and every other column at its default. Nothing is sent to
            // the server until the row is selected and saved.
            DataRow row = Data.NewRow();
            row["STATUS"] = 1;
            Data.Rows.Add(row);
        }

        /// <summary>
        /// 删除
        /// </summary>
        public void Delete()
        {
            string Message = "";
            // Nothing is deleted before a price list is set (Id 0).
            if (Id == 0)
            {
                return;
            }
            // Selected rows are gathered first, because removing rows from Data.Rows while
            // enumerating it would fail. A row counts as selected only when its IsSelected value
            // equals the boolean true.
            List<DataRow> list = new List<DataRow>();
            foreach (DataRow row in Data.Rows)
            {
                if (row["IsSelected"].Equals(true))
                {
                    list.Add(row);
                }
            }
            foreach (DataRow row in list)
            {
                // Unlike Save, each delete posts a single JSON object, not an array, naming the
                // area by name and price list.
                var param = new
                {
                    name = row["NAME"] == null ? "" : row["NAME"].ToString(),
                    priceId = Id
                };
                string strJson = JsonConvert.SerializeObject(param);
                var result2 = DataRequest.Post<int?>("/area/delete", strJson, 60000 * 5);
                if (result2.Status == "success")
                {

                    // A row leaves the grid only after the server reports success. Failed rows
                    // stay, and their messages are shown together at the end.
                    Data.Rows.Remove(row);
                }
                else
                {
                    Message += row["NAME"] == null ? "" : row["NAME"].ToString() + result2.Message + "\r\n";
                }
            }
            if (Message != "")
            {
                MessageBox.Show(Message);
            }
        }

        /// <summary>
        /// 选择目的地
        /// </summary>
        private void SelectDes()
        {
            // A blank Des shows the full list again. Reading Des here also writes non-empty text
            // into the current row's NAME.
            if (string.IsNullOrWhiteSpace(Des))
            {
                DataDes = SaveDataDes;
            }
            else
            {
                // Each character reassigns DataDes, so only the last character decides the filter.
                // If it lies in 0x4E00–0x9FBB (CJK ideographs), destinations are matched by Name
                // containing Des; otherwise by Code containing Des upper-cased and trimmed. For
                // example, "ab" filters to codes containing "AB".
                char[] chars = Des.ToCharArray();
                for (int i = 0; i < chars.Length; i++)
                {
                    if (chars[i] >= 0x4E00 && chars[i] <= 0x9FBB)
                    {
                        DataDes = SaveDataDes.Where(p => p.Name.Contains(Des)).ToList();
                    }
                    else
                    {
                        DataDes = SaveDataDes.Where(p => !string.IsNullOrEmpty(p.Code) && p.Code.Contains(Des.ToUpper().Trim())).ToList();
                    }
                }
            }
            // The drop-down opens after every filter, even when the filtered list is empty.
            IsDropDownOpen = true;
        }

        /// <summary>
        /// Closes the window passed in; nothing is saved first.
        /// </summary>
        public void Cancel(Window window)
        {
            window.Close();
        }
    }
}
