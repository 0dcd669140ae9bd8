/*
 * Backs a destination list screen. It loads destination rows with their comma-joined aliases and
 * postcode counts through one shared SQL template, and lets the user search, add, edit, delete,
 * batch-save, import and export them. BaseSql holds a {0} slot that Query fills with nothing,
 * while Search and UpdateRow fill it with a where clause. Save and Delete act only on rows whose
 * IsSelected value parses as true. Add and Update open DesEditWindow modally, and Import swaps in
 * Excel data that stays local until Save posts it.
 */
using Common.Export;
using Common.Offices;
using Common.Utils;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using Common.Price.Views;

namespace Common.Price.ViewModels {
    public class DestinationManagementViewModel : Microsoft.Practices.Prism.ViewModel.NotificationObject {
        /// <summary>
        /// Read through DataAccess on every use rather than stored in a field.
        /// </summary>
        private static Common.DataRequest DataRequest => DataAccess.DataRequest;

        #region Commands
        public Microsoft.Practices.Prism.Commands.DelegateCommand AddCommand { get; private set; }
        public Microsoft.Practices.Prism.Commands.DelegateCommand DeleteCommand { get; private set; }
        public Microsoft.Practices.Prism.Commands.DelegateCommand QueryCommand { get; private set; }
        public Microsoft.Practices.Prism.Commands.DelegateCommand UpdateCommand { get; private set; }
        public Microsoft.Practices.Prism.Commands.DelegateCommand SaveCommand { get; private set; }

        /// <summary>
        /// Unlike the commands, this delegate takes the search text as its argument; the
        /// constructor points it at Search, and callers may replace it.
        /// </summary>
        public Action<string> SearchAction { get; set; }
        public Microsoft.Practices.Prism.Commands.DelegateCommand ExportCommand { get; private set; }
        public Microsoft.Practices.Prism.Commands.DelegateCommand ImportCommand { get; private set; }
        public Microsoft.Practices.Prism.Commands.DelegateCommand DownloadTemplateCommand { get; private set; }

        /// <summary>
        /// Must keep exactly one {0} placeholder ahead of "order by"; string.Format fills it with
        /// an empty string or a where clause.
        /// </summary>
        public string BaseSql { get; set; }
        #endregion

        private bool _isDisplayM;
        private string _desAuth;
        public bool IsDisplayM {
            get {
                return _isDisplayM;
            }
            set {
                _isDisplayM = value;
                RaisePropertyChanged("IsDisplayM");
            }
        }

        public string DesAuth {
            get {
                return _desAuth;
            }
            set {
                _desAuth = value;
                RaisePropertyChanged("DesAuth");
            }
        }

        private bool _isLoading = false;
        public bool IsLoading {
            get {
                return _isLoading;
            }
            set {
                _isLoading = value;
                RaisePropertyChanged("IsLoading");
            }
        }

        private DataTable _dataTable;
        public DataTable DataTable {
            get {
                return _dataTable;
            }
            set {
                _dataTable = value;
                RaisePropertyChanged("DataTable");
            }
        }

        private DataRowView _row;
        public DataRowView Row {
            get {
                return _row;
            }
            set {
                _row = value;
                RaisePropertyChanged("Row");
            }
        }

        public DestinationManagementViewModel() {
            // DesAuth mirrors the W_Des permission as the text "Visible" or "Collapsed", for
            // bindings that want a visibility value instead of a bool.
            IsDisplayM = UserPermition.HasPermition("W_Des");
            if(IsDisplayM) {
                DesAuth = "Visible";
            } else {
                DesAuth = "Collapsed";
            }

            AddCommand = new Microsoft.Practices.Prism.Commands.DelegateCommand(Add);
            DeleteCommand = new Microsoft.Practices.Prism.Commands.DelegateCommand(Delete);
            QueryCommand = new Microsoft.Practices.Prism.Commands.DelegateCommand(Query);
            UpdateCommand = new Microsoft.Practices.Prism.Commands.DelegateCommand(Update);
            SaveCommand = new Microsoft.Practices.Prism.Commands.DelegateCommand(Save);
            SearchAction = Search;
            ExportCommand = new Microsoft.Practices.Prism.Commands.DelegateCommand(Export);
            ImportCommand = new Microsoft.Practices.Prism.Commands.DelegateCommand(Import);
            DownloadTemplateCommand = new Microsoft.Practices.Prism.Commands.DelegateCommand(DownloadTemplate);
            // The first subquery counts the destination's postcodes, and Oracle's listagg joins
            // its aliases alphabetically with commas; both come back as the POSTCODE_COUNT and
            // ALIAS columns that Save, Export and Import use.
            this.BaseSql = @"select t.id,
                       t.name,
                       t.code,
                       t.postcode_expression,
                       t.phone_expression,
                       t.memo,
                       t.create_user,
                       t.create_date,
                       t.modify_user,
                       t.modify_date,
                       t.status,
                       t.region,
                       (select count(t3.postcode) from t_des_postcode t3 where t3.des_id = t.id)  postcode_count,
                       (SELECT listagg(alias, ',') within group(order by alias)
                                                      FROM t_des_alias oc
                                                     where oc.des_id = t.id
                                                     ) alias
                  from t_des t {0} order by t.code";
            // The first load starts during construction, so the view model exists before its table
            // is filled.
            this.QueryCommand.Execute();
        }

        /// <summary>
        /// 查询数据
        /// </summary>
        public void Query() {
            try {
                if(!string.IsNullOrEmpty(this.BaseSql)) {
                    // Clearing empties the bound table at once; the object itself is only replaced
                    // when the worker completes.
                    if(DataTable != null)
                        DataTable.Clear();
                    BackgroundWorker bw = new BackgroundWorker();
                    bw.DoWork += (sender, e) => {
                        try {
                            // IsLoading becomes true on the worker thread and is reset in
                            // RunWorkerCompleted, which runs whether or not the query succeeded.
                            IsLoading = true;
                            // Always loads every row, ignoring any search text currently entered.
                            string sqlStr = string.Format(this.BaseSql, "");
                            DataTable tmpTable = DataRequest.Query(sqlStr, DataColumnUtils.IsSelectedDefaultFalse);
                            e.Result = tmpTable;
                        } catch(Exception ex) {
                            // The exception is swallowed here, so e.Result stays null.
                            MessageBox.Show(ex.Message);
                        }
                    };
                    bw.RunWorkerCompleted += (sender, e) => {
                        // A null result leaves the previously cleared table bound, so the grid
                        // stays empty after a failed load.
                        if(e.Result != null)
                            DataTable = (DataTable)e.Result;
                        IsLoading = false;
                    };
                    bw.RunWorkerAsync();
                }
            } catch(Exception ex) {
                MessageBox.Show(ex.Message);
            }
        }

        public void Add() {
            try {
                DesEditWindow editWindow = new DesEditWindow();
                (editWindow.DataContext as DesEditViewModel).Id = null;
                if(editWindow.ShowDialog() == true) {
                    Query();
                }
            } catch(Exception ex) {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 保存数据
        /// </summary>
        public void Save() {
            try {
                // bool.Parse accepts only "True" or "False" text, so any other IsSelected value
                // throws and the outer catch shows the message.
                var saveData = DataTable?.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
                if(saveData != null && saveData.Count > 0) {
                    List<Object> datas = new List<object>();
                    foreach(var row in saveData) {
                        // The anonymous object's property names become the JSON keys; for example,
                        // a row with CODE "A1" becomes {"code":"A1","name":...}. ID is not sent,
                        // and the postcode count is sent as a string.
                        var param = new {
                            code = row["CODE"].Convert<string>(),
                            name = row["NAME"].Convert<string>(),
                            postcodeExpression = row["POSTCODE_EXPRESSION"].Convert<string>(),
                            phoneExpression = row["PHONE_EXPRESSION"].Convert<string>(),
                            alias = row["ALIAS"].Convert<string>(),
                            postcodeCount = row["POSTCODE_COUNT"].Convert<string>()
                        };
                        datas.Add(param);
                    }
                    try {
                        string json = JsonConvert.SerializeObject(datas);
                        // Only a Status of exactly "success" counts as saved; any other status
                        // shows the server message.
                        var result = DataRequest.Post<int?>("/des/addBatch", json, 300000);
                        if(result.Status == "success") {
                            Toast.Show(Data.Language.Get("Lang.SaveSuccess"));
                            // Reloading replaces the table, so the selection marks set before
                            // saving are lost.
                            Query();
                        } else {
                            MessageBox.Show(Data.Language.Get("Lang.SaveFailed") + " " + result.Message);
                        }
                    } catch(Exception ex) {
                        MessageBox.Show(ex.Message);
                        return;
                    }
                } else {
                    MessageBox.Show(Data.Language.Get("Lang.PleaseCheckTheData"));
                }
            } catch(Exception ex) {
                MessageBox.Show(ex.Message);
            }
        }

        public void Delete() {
            try {
                // There is no null check here, unlike in Save; a null table throws, and the outer
                // catch reports it.
                var deleteData = DataTable.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
                if(deleteData.Count > 0) {
                    // Nothing is sent unless the user confirms with OK; Cancel simply ends the
                    // method.
                    if(MessageBox.Show(Data.Language.Get("Lang.Alert.ConfirmDeleteSelected", "Lang.Des"), Data.Language.Get("Lang.Title.Alert"), MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK) {
                        List<object> datas = new List<object>();
                        List<DataRow> dataRows = new List<DataRow>();
                        foreach(var row in deleteData) {
                            // Each id is wrapped in its own object; for example, rows with IDs 5
                            // and 9 serialize to [{"id":5},{"id":9}]. long.Parse throws on an
                            // empty ID.
                            var data = new Dictionary<string, long> {
                                {
                                    "id",long.Parse(row["ID"].ToString())
                                }
                            };
                            datas.Add(data);
                            // The same DataRow objects are kept so they can be removed locally
                            // after success, without querying the database again.
                            dataRows.Add(row);
                        }
                        try {
                            string json = JsonConvert.SerializeObject(datas);
                            var result = DataRequest.Post<int?>("/des/delete", json, 300000);
                            if(result.Status == "success") {
                                Toast.Show(Data.Language.Get("Lang.DeleteSuccess"));
                                foreach(var item in dataRows) {
                                    DataTable.Rows.Remove(item);
                                }
                                // ToTable builds a new table from the default view; assigning it
                                // raises the change notification so the bound grid refreshes.
                                DataTable = DataTable.DefaultView.ToTable();
                            } else {
                                MessageBox.Show(Data.Language.Get("Lang.DeleteFailed") + " " + result.Message);
                            }
                        } catch(Exception ex) {
                            MessageBox.Show(ex.Message);
                            return;
                        }
                    }
                } else {
                    MessageBox.Show(Data.Language.Get("Lang.PleaseCheckTheData"));
                }
            } catch(Exception ex) {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 更新
        /// </summary>
        public void Update() {
            int? lid = null;
            if(Row != null) {
                // An empty ID converts to null, so the row cannot be edited until it has been
                // saved.
                lid = Row["ID"].Convert<int?>();
                if(lid == null) {
                    MessageBox.Show(Data.Language.Get("Lang.PleaseSaveFirst"));
                    return;
                }
                DesEditWindow editWindow = new DesEditWindow();
                (editWindow.DataContext as DesEditViewModel).Id = lid;
                if(editWindow.ShowDialog() == true) {
                    // Only the edited row is read back, so other rows keep their current values
                    // and selection.
                    UpdateRow(lid);
                }
            } else {
                MessageBox.Show(Data.Language.Get("Lang.PleaseCheckTheData"));
            }
        }

        private void UpdateRow(int? id) {
            if(id == null)
                return;
            // The id is an int, so the text is only digits, e.g. "where t.id=42".
            string wheres = $@"where t.id={id}";
            string sqlStr = string.Format(this.BaseSql, wheres);
            // Copying ItemArray below also copies this query's IsSelected value into the existing
            // row.
            var tmpTable = DataRequest.Query(sqlStr, DataColumnUtils.IsSelectedDefaultTrue, true);
            // Rows[0] throws if no row came back; exceptions here are not caught and reach
            // Update's caller.
            var row = tmpTable?.Rows[0];
            foreach(DataRow dr in DataTable.Rows) {
                // The first row with a matching ID takes the values by position, which relies on
                // both tables sharing the same column order.
                if(dr["ID"].ToString().Convert<int>() == id) {
                    dr.ItemArray = row.ItemArray;
                    break;
                }
            }
        }

        public void Search(string str) {
            string wheres = "";
            if(string.IsNullOrEmpty(str)) {
                // "where 1=1" loads every row like Query, but synchronously and without touching
                // IsLoading.
                wheres = "where 1=1";
            } else {
                // Single quotes are doubled so the keyword stays inside the SQL literal; for
                // example, "o'hara" becomes O''HARA, and matching uses the upper-cased text.
                string keyword = str.ToUpper().Replace("'", "''");
                wheres = $@"where t.name like '%{keyword}%' or t.code like '%{keyword}%'";
            }
            try {
                string sqlStr = string.Format(this.BaseSql, wheres);
                // A failed search shows the message and leaves the previous table in place.
                this.DataTable = DataRequest.Query(sqlStr, DataColumnUtils.IsSelectedDefaultFalse);
            } catch(Exception ex) {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 导出数据
        /// </summary>
        public void Export() {
            // A table with columns but no rows still passes this check and is exported empty.
            if(DataTable == null || DataTable.Columns.Count == 0) {
                MessageBox.Show(Data.Language.Get("Lang.Tips.DataRequired"));
                return;
            }
            // Each pair maps a localized header caption to a DataTable column; Import uses the
            // same six pairs, so an exported file lines up with the import mapping.
            List<ExcelGridTextColumn> Columns = new List<ExcelGridTextColumn>();
            Columns.Add(new ExcelGridTextColumn(Data.Language.Get("Lang.Name"), "NAME"));
            Columns.Add(new ExcelGridTextColumn(Data.Language.Get("Lang.Code"), "CODE"));
            Columns.Add(new ExcelGridTextColumn(Data.Language.Get("Lang.Alias"), "ALIAS"));
            Columns.Add(new ExcelGridTextColumn(Data.Language.Get("Lang.PostcodeRule"), "POSTCODE_EXPRESSION"));
            Columns.Add(new ExcelGridTextColumn(Data.Language.Get("Lang.PhoneRules"), "PHONE_EXPRESSION"));
            Columns.Add(new ExcelGridTextColumn(Data.Language.Get("Lang.NumberOfPostcode"), "POSTCODE_COUNT"));
            var exportWindow = new ExportWindow();
            (exportWindow.DataContext as ExportViewModel).DataSouce = this.DataTable;
            (exportWindow.DataContext as ExportViewModel).Columns = Columns;
            (exportWindow.DataContext as ExportViewModel).Name = Data.Language.Get("Lang.Des");
            // The window is shown non-modally and receives the same DataTable instance, not a
            // copy.
            exportWindow.Show();
        }
        /// <summary>
        /// 导入数据
        /// </summary>
        public void Import() {
            // Keys are Excel header captions and values are column names; Add throws if two
            // language entries resolve to the same text.
            Dictionary<string, string> importMappers = new Dictionary<string, string>();
            importMappers.Add(Data.Language.Get("Lang.Name"), "NAME");
            importMappers.Add(Data.Language.Get("Lang.Code"), "CODE");
            importMappers.Add(Data.Language.Get("Lang.Alias"), "ALIAS");
            importMappers.Add(Data.Language.Get("Lang.PostcodeRule"), "POSTCODE_EXPRESSION");
            importMappers.Add(Data.Language.Get("Lang.PhoneRules"), "PHONE_EXPRESSION");
            importMappers.Add(Data.Language.Get("Lang.NumberOfPostcode"), "POSTCODE_COUNT");
            // IsSelected maps to itself so imported rows carry the flag that Save filters on; a
            // header of a single space maps to ID.
            importMappers.Add("IsSelected", "IsSelected");
            importMappers.Add(" ", "ID");
            // The bound table is replaced outright; nothing is written to the database until Save
            // posts the selected rows.
            DataTable = ExportUtils.ImportExcel(importMappers);
        }

        /// <summary>
        /// 下载模板
        /// </summary>
        public void DownloadTemplate() {
            string desTemplate = Data.Language.Get("Lang.DesTemplate");
            // The path depends on the process's current working directory, and the template's file
            // name is taken from the language resources.
            string sourcePath = Directory.GetCurrentDirectory() + $@"\ExcelTemplate\{desTemplate}";
            ExportUtils.DownloadTemplate(desTemplate, sourcePath);
        }



    }


}
