/*
 * Drives a price-list management screen. It loads price lists, the partitions (areas) of a
 * selected list, and the weight-band price items for a chosen list, partition and cargo type, and
 * it sends add, update, copy, delete, batch-import and trial-price requests to a server API. The
 * three levels load in turn: Query fills Price, PriceSelected fills Area for PriceId, and
 * LoadPriceItem fills PriceItem for PriceId, AreaId and CargoType. Most commands take no arguments
 * and read the current selection from PriceId, AreaId, CargoType, Row and AreaRow, so those must
 * hold the selection before a command runs. Price-list and area reads run on BackgroundWorker
 * threads. Item loads and every Post run synchronously. After a successful write, the affected
 * level is reloaded.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using Common.Export;
using Common.Offices;
using Common.Price.Data;
using Common.Price.Views;
using Common.Utils;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Microsoft.Win32;
using Newtonsoft.Json;
using DataColumnUtils = Common.Utils.DataColumnUtils;
using File = System.IO.File;

namespace Common.Price.ViewModels
{
    public class PriceListManagementViewModel : NotificationObject
    {
        /// <summary>
        /// Expression-bodied, so each use reads DataAccess.DataRequest again rather than caching
        /// one instance in this view model.
        /// </summary>
        private static Common.DataRequest DataRequest => DataAccess.DataRequest;

        #region Command

        /// <summary>
        /// Every command is created in the constructor and bound to a method of the same name, with
        /// the exception of CargoTypeSelectedCommand, which reuses LoadPriceItem.
        /// </summary>
        public DelegateCommand DownloadTemplateCommand { get; private set; }
        public DelegateCommand<string> QueryCommand { get; private set; }
        public DelegateCommand PriceSelectedCommand { get; private set; }
        public DelegateCommand AreaSelectedCommand { get; private set; }
        public DelegateCommand CargoTypeSelectedCommand { get; private set; }
        public DelegateCommand CreateCommand { get; private set; }
        public DelegateCommand ModifyCommand { get; private set; }
        public DelegateCommand CopyCommand { get; private set; }
        public DelegateCommand SaveCommand { get; private set; }
        public DelegateCommand PriceDeleteCommand { get; private set; }
        public DelegateCommand PriceItemsDeleteCommand { get; private set; }
        public DelegateCommand AreaSettingCommand { get; private set; }
        public DelegateCommand ClearCommand { get; private set; }
        public DelegateCommand PriceItemSelectionChangedCommand { get; private set; }
        public DelegateCommand<string> ImportCommand { get; private set; }
        public DelegateCommand TrialCommand { get; private set; }
        public DelegateCommand RefreshCommand { get; private set; }

        /// <summary>
        /// Set to Query in the constructor, so a search box can run the same filtered query as
        /// QueryCommand without going through a command.
        /// </summary>
        public Action<string> SearchAction { get; set; }

        /// <summary>
        /// Id of the price item being edited. Null means the form holds a new item, and Save uses
        /// this to choose between the add and the update request.
        /// </summary>
        private int? _priceItemId;

        public int? PriceItemId
        {
            get { return _priceItemId; }
            set
            {
                _priceItemId = value;
                RaisePropertyChanged(nameof(PriceItemId));
            }
        }

        /// <summary>
        /// Visibility strings for the price-entry fields, keyed on PriceType. Type 0 shows only the
        /// total price, types 1 to 3 show unit price and unit weight, type 2 also shows the first
        /// price, and type 3 the additional price. For example, PriceType 2 gives First, UnitPrice
        /// and UnitWeight visible and Total and Additional collapsed. A null PriceType collapses
        /// all five.
        /// </summary>
        public string FirstPriceVisible => PriceType == 2 ? "visible" : "Collapsed";
        public string TotalPriceVisible => PriceType == 0 ? "visible" : "Collapsed";
        public string UnitPriceVisible => (PriceType == 1 || PriceType == 2 || PriceType == 3) ? "visible" : "Collapsed";
        public string UnitWeightVisible => (PriceType == 1 || PriceType == 2 || PriceType == 3) ? "visible" : "Collapsed";
        public string AdditionalPriceVisible => PriceType == 3 ? "visible" : "Collapsed";

        private int? _priceType;

        /// <summary>
        /// The five visibility properties are computed and have no setters, so this setter raises
        /// their change events itself. Without that, bound fields would keep showing the layout of
        /// the previous price type.
        /// </summary>
        public int? PriceType
        {
            get { return _priceType; }
            set
            {
                _priceType = value;
                RaisePropertyChanged(nameof(PriceType));
                RaisePropertyChanged(nameof(FirstPriceVisible));
                RaisePropertyChanged(nameof(TotalPriceVisible));
                RaisePropertyChanged(nameof(UnitPriceVisible));
                RaisePropertyChanged(nameof(UnitWeightVisible));
                RaisePropertyChanged(nameof(AdditionalPriceVisible));
            }
        }

        /// <summary>
        /// Lower bound of the weight band. On the add path Save refuses to post when this or
        /// EndWeight is null.
        /// </summary>
        private decimal? _beginWeight;

        public decimal? BeginWeight
        {
            get { return _beginWeight; }
            set
            {
                _beginWeight = value;
                RaisePropertyChanged(nameof(BeginWeight));
            }
        }

        private decimal? _endWeight;

        public decimal? EndWeight
        {
            get { return _endWeight; }
            set
            {
                _endWeight = value;
                RaisePropertyChanged(nameof(EndWeight));
            }
        }

        /// <summary>
        /// Maps to the PRICE column. On the add path a null value is sent as 0, and on the update
        /// path it is sent as null.
        /// </summary>
        private decimal? _priceValue;

        public decimal? PriceValue
        {
            get { return _priceValue; }
            set
            {
                _priceValue = value;
                RaisePropertyChanged(nameof(PriceValue));
            }
        }

        private decimal? _unitWeight;

        public decimal? UnitWeight
        {
            get { return _unitWeight; }
            set
            {
                _unitWeight = value;
                RaisePropertyChanged(nameof(UnitWeight));
            }
        }

        private decimal? _unitPrice;

        public decimal? UnitPrice
        {
            get { return _unitPrice; }
            set
            {
                _unitPrice = value;
                RaisePropertyChanged(nameof(UnitPrice));
            }
        }

        #region UI

        /// <summary>
        /// Format string for the price-list query. Its single {0} placeholder receives either an
        /// empty string or a name filter clause from Query.
        /// </summary>
        public string BaseSql { get; set; }
        private bool _isLoading = false;

        /// <summary>
        /// Set true when a background query starts and false when it completes, on both the success
        /// and the error path.
        /// </summary>
        public bool IsLoading
        {
            get { return _isLoading; }
            set
            {
                _isLoading = value;
                RaisePropertyChanged(nameof(IsLoading));
            }
        }

        private bool _isDisplayM;

        /// <summary>
        /// Set once in the constructor from the "W_Price" permission check. PriceAuth mirrors it as
        /// a visibility string.
        /// </summary>
        public bool IsDisplayM
        {
            get { return _isDisplayM; }
            set
            {
                _isDisplayM = value;
                RaisePropertyChanged(nameof(IsDisplayM));
            }
        }

        private string _priceAuth;

        public string PriceAuth
        {
            get { return _priceAuth; }
            set
            {
                _priceAuth = value;
                RaisePropertyChanged(nameof(PriceAuth));
            }
        }

        private DataTable _price;

        /// <summary>
        /// Result of Query, with the ATTR_FEES column filled in on the client. PriceDelete removes
        /// rows from this table in place instead of querying again.
        /// </summary>
        public DataTable Price
        {
            get { return _price; }
            set
            {
                _price = value;
                RaisePropertyChanged(nameof(Price));
            }
        }

        private DataTable _area;

        /// <summary>
        /// One row per area_id, discount and volumetric method group. AREA_NAME holds the names of
        /// that group joined with commas.
        /// </summary>
        public DataTable Area
        {
            get { return _area; }
            set
            {
                _area = value;
                RaisePropertyChanged(nameof(Area));
            }
        }

        private DataTable _priceItem;

        /// <summary>
        /// Items of the current price list, partition and cargo type, ordered by begin weight.
        /// </summary>
        public DataTable PriceItem
        {
            get { return _priceItem; }
            set
            {
                _priceItem = value;
                RaisePropertyChanged(nameof(PriceItem));
            }
        }

        private DataRowView _areaRow;

        /// <summary>
        /// Selected partition row. Trial reads its AREA_NAME and returns without doing anything
        /// while it is null.
        /// </summary>
        public DataRowView AreaRow
        {
            get { return _areaRow; }
            set
            {
                _areaRow = value;
                RaisePropertyChanged(nameof(AreaRow));
            }
        }
        private string _weight;
        /// <summary>
        /// Kept as text from the input box and converted to decimal only inside Trial.
        /// </summary>
        public string Weight
        {
            get { return _weight; }
            set
            {
                _weight = value;
                RaisePropertyChanged(nameof(Weight));
            }
        }
        private decimal _returnPrice;
        /// <summary>
        /// Total amount returned by the last successful Trial call. It keeps its old value when a
        /// response carries no totalAmount.
        /// </summary>
        public decimal ReturnPrice
        {
            get { return _returnPrice; }
            set
            {
                _returnPrice = value;
                RaisePropertyChanged(nameof(ReturnPrice));
            }
        }

        private DataRowView _row;
        /// <summary>
        /// Selected price-item row. The setter raises no change event. PriceItemSelectionChanged
        /// and PriceItemsDelete read it directly.
        /// </summary>
        public DataRowView Row
        {
            get { return _row; }
            set { _row = value; }
        }

        /// <summary>
        /// -1 means no item row is selected. The setter also refreshes IsModify and IsAdd, which
        /// are derived from this index.
        /// </summary>
        private int _priceItemSelectedIndex = -1;

        public int PriceItemSelectedIndex
        {
            get { return _priceItemSelectedIndex; }
            set
            {
                _priceItemSelectedIndex = value;
                RaisePropertyChanged(nameof(PriceItemSelectedIndex));
                RaisePropertyChanged(nameof(IsModify));
                RaisePropertyChanged(nameof(IsAdd));
            }
        }

        /// <summary>
        /// The two strings are complements: exactly one is "Visible" at any time, for the modify
        /// and add buttons respectively.
        /// </summary>
        public string IsModify => PriceItemSelectedIndex != -1 ? "Visible" : "Collapsed";
        public string IsAdd => PriceItemSelectedIndex == -1 ? "Visible" : "Collapsed";

        #endregion

        #region Selected

        private int? _priceId;

        public int? PriceId
        {
            get { return _priceId; }
            set
            {
                _priceId = value;
                RaisePropertyChanged(nameof(PriceId));
            }
        }

        private int? _areaId;

        public int? AreaId
        {
            get { return _areaId; }
            set
            {
                _areaId = value;
                RaisePropertyChanged(nameof(AreaId));
            }
        }

        /// <summary>
        /// Starts at 1, so the TypePackage option is checked when the screen opens. The setter
        /// raises only the three option properties, not CargoType itself.
        /// </summary>
        private int? _cargoType = 1;

        public int? CargoType
        {
            get { return _cargoType; }
            set
            {
                _cargoType = value;
                RaisePropertyChanged(nameof(TypeFile));
                RaisePropertyChanged(nameof(TypePackage));
                RaisePropertyChanged(nameof(TypeBag));
            }
        }

        /// <summary>
        /// Radio-button style view of _cargoType. Only a true value changes the stored type. A
        /// false value, sent when another option is checked, leaves it alone, so the newly checked
        /// option wins whatever order the two setters run in. Each setter raises all three
        /// properties so every button re-reads its state.
        /// </summary>
        public bool? TypeFile
        {
            get { return _cargoType == 0; }
            set
            {
                if (value == true)
                {
                    _cargoType = 0;
                }

                RaisePropertyChanged(nameof(TypeFile));
                RaisePropertyChanged(nameof(TypePackage));
                RaisePropertyChanged(nameof(TypeBag));
            }
        }

        public bool? TypePackage
        {
            get { return _cargoType == 1; }
            set
            {
                if (value == true)
                {
                    _cargoType = 1;
                }

                RaisePropertyChanged(nameof(TypeFile));
                RaisePropertyChanged(nameof(TypePackage));
                RaisePropertyChanged(nameof(TypeBag));
            }
        }

        public bool? TypeBag
        {
            get { return _cargoType == 2; }
            set
            {
                if (value == true)
                {
                    _cargoType = 2;
                }

                RaisePropertyChanged(nameof(TypeFile));
                RaisePropertyChanged(nameof(TypePackage));
                RaisePropertyChanged(nameof(TypeBag));
            }
        }
        /// <summary>
        /// Set to 0 after areas load, so the first partition row becomes selected in the view.
        /// </summary>
        private int? _areaSelectedIndex;

        public int? AreaSelectedIndex
        {
            get { return _areaSelectedIndex; }
            set
            {
                _areaSelectedIndex = value;
                RaisePropertyChanged(nameof(AreaSelectedIndex));
            }
        }

        #endregion
        #endregion

        /// <summary>
        /// Sets up the permission-based visibility, wires every command to its handler, and stores
        /// the price-list query text. It loads no data itself.
        /// </summary>
        public PriceListManagementViewModel()
        {
            // The PriceAuth string lets XAML bind Visibility directly without a converter.
            IsDisplayM = UserPermition.HasPermition("W_Price");
            if (IsDisplayM)
            {
                PriceAuth = "Visible";
            }
            else
            {
                PriceAuth = "Collapsed";
            }
            QueryCommand = new DelegateCommand<string>(Query);
            CreateCommand = new DelegateCommand(Create);
            ModifyCommand = new DelegateCommand(Modify);
            SaveCommand = new DelegateCommand(Save);
            CopyCommand = new DelegateCommand(Copy);
            PriceSelectedCommand = new DelegateCommand(PriceSelected);
            AreaSelectedCommand = new DelegateCommand(AreaSelected);
            AreaSettingCommand = new DelegateCommand(AreaSetting);
            PriceDeleteCommand = new DelegateCommand(PriceDelete);
            PriceItemSelectionChangedCommand = new DelegateCommand(PriceItemSelectionChanged);
            PriceItemsDeleteCommand = new DelegateCommand(PriceItemsDelete);
            DownloadTemplateCommand = new DelegateCommand(DownloadTemplate);
            ImportCommand = new DelegateCommand<string>(Import);
            RefreshCommand = new DelegateCommand(Refresh);
            ClearCommand = new DelegateCommand(Clear);
            // Changing cargo type only needs the item list reloaded, since PriceId and AreaId stay
            // the same.
            CargoTypeSelectedCommand = new DelegateCommand(LoadPriceItem);
            SearchAction = Query;
            TrialCommand = new DelegateCommand(Trial);
            // Oracle SQL. The inner row_number keeps only the most recent T_PRICE_ITEM row per
            // price_id, and the (+) outer join then attaches its modify_user and modify_date, so
            // each list appears once even when it has no items. fuel_fee is turned into a percent
            // string, for example 0.15 becomes "15%", and is null when zero or null. ATTR_FEES
            // starts as null and is filled on the client. Only rows with type 1 are listed, sorted
            // by Chinese pinyin.
            BaseSql = @"select t.id,
                                       t.name,
                                       t.customs_fee,
                                       (case
                                         when t.fuel_fee is null or t.fuel_fee = 0 then
                                          null
                                         else
                                          (t.fuel_fee * 100) || '%'
                                       end) as fuel_fee,
                                       t.pick_fee,
                                       t.ship_fee,
                                       t.pack_fee,
                                       t.check_fee,
                                       t.other_fee,
                                       null as attr_fees,
                                       pi.modify_user,
                                       pi.modify_date
                                  from t_price t,
                                       (select *
                                                  from ( select pi.price_id,
                                                pi.modify_user,
                                                pi.modify_date,
                                                row_number() over(partition by pi.price_id order by pi.modify_date desc) rn
                                           from T_PRICE_ITEM pi)
                                                 where rn = 1) pi
                                 where t.id = pi.price_id(+)
                                   and t.type = 1 {0} order by nlssort(t.name,'NLS_SORT=SCHINESE_PINYIN_M')";
        }

        /// <summary>
        /// The search text never enters the SQL text. "abc" becomes the bound parameter "%abc%" and
        /// the placeholder receives "and t.name like ?". Empty or null text leaves the placeholder
        /// empty and sends no parameters.
        /// </summary>
        public void Query(string str)
        {
            var parameters = new object[0];
            if (!string.IsNullOrEmpty(str))
            {
                parameters = new object[] { "%" + str + "%" };
                str = "and t.name like ?";
            }

            var sql = string.Format(BaseSql, str);
            if (!string.IsNullOrEmpty(sql))
            {
                // The query runs on a worker thread. RunWorkerCompleted is raised back on the
                // thread that called RunWorkerAsync, so Price is replaced on that thread.
                var priceWorker = new BackgroundWorker();
                priceWorker.DoWork += delegate (object sender, DoWorkEventArgs e)
                {
                    IsLoading = true;
                    // The two Query overloads differ only in whether a parameter array is passed,
                    // so the one without parameters is picked for an unfiltered search.
                    e.Result = parameters.Length == 0
                        ? DataRequest.Query(sql, DataColumnUtils.IsSelectedDefaultFalse)
                        : DataRequest.Query(sql, parameters, DataColumnUtils.IsSelectedDefaultFalse);
                };

                priceWorker.RunWorkerCompleted += delegate (object sender, RunWorkerCompletedEventArgs e)
                {
                    // On error, Price keeps its previous table and only the loading flag is reset
                    // before the message is shown.
                    if (e.Error != null)
                    {
                        IsLoading = false;
                        MessageBox.Show(e.Error.Message);
                        return;
                    }
                    var result = (DataTable)e.Result;

                    // Builds a multi-line fee summary for each row. Null or zero fees are skipped,
                    // fuel fee is already a string from the SQL so only emptiness is checked, and
                    // a line break is added only once the text is non-empty. For example, customs
                    // 5, fuel null, pick 0 and ship 3 give "CustomsFee:5\r\nShipFee:3", with
                    // localized labels.
                    foreach (DataRow row in result.Rows)
                    {
                        var feeName = "";
                        var customsFee = Converter.Convert<decimal?>(row["CUSTOMS_FEE"]);
                        var fuelFee = Converter.Convert<string>(row["FUEL_FEE"]);
                        var pickFee = Converter.Convert<decimal?>(row["PICK_FEE"]);
                        var shipFee = Converter.Convert<decimal?>(row["SHIP_FEE"]);
                        var packFee = Converter.Convert<decimal?>(row["PACK_FEE"]);
                        var checkFee = Converter.Convert<decimal?>(row["CHECK_FEE"]);
                        var otherFee = Converter.Convert<decimal?>(row["OTHER_FEE"]);
                        if (customsFee != null && customsFee != 0)
                        {
                            feeName += Language.Get("Lang.CustomsFee") + ":" + customsFee;
                        }

                        if (!string.IsNullOrEmpty(fuelFee))
                        {
                            if (!string.IsNullOrEmpty(feeName))
                            {
                                feeName += "\r\n";
                            }

                            feeName += Language.Get("Lang.FuelFee") + ":" + fuelFee;
                        }

                        if (pickFee != null && pickFee != 0)
                        {
                            if (!string.IsNullOrEmpty(feeName))
                            {
                                feeName += "\r\n";
                            }

                            feeName += Language.Get("Lang.PickFee") + ":" + pickFee;
                        }

                        if (shipFee != null && shipFee != 0)
                        {
                            if (!string.IsNullOrEmpty(feeName))
                            {
                                feeName += "\r\n";
                            }

                            feeName += Language.Get("Lang.ShipFee") + ":" + shipFee;
                        }

                        if (packFee != null && packFee != 0)
                        {
                            if (!string.IsNullOrEmpty(feeName))
                            {
                                feeName += "\r\n";
                            }

                            feeName += Language.Get("Lang.PackFee") + ":" + packFee;
                        }

                        if (checkFee != null && checkFee != 0)
                        {
                            if (!string.IsNullOrEmpty(feeName))
                            {
                                feeName += "\r\n";
                            }

                            feeName += Language.Get("Lang.CheckFee") + ":" + checkFee;
                        }

                        if (otherFee != null && otherFee != 0)
                        {
                            if (!string.IsNullOrEmpty(feeName))
                            {
                                feeName += "\r\n";
                            }

                            feeName += Language.Get("Lang.OtherFee") + ":" + otherFee;
                        }

                        row["ATTR_FEES"] = feeName;
                    }

                    // The table is assigned only after every row has its summary, so the bound
                    // grid receives the finished table in one change.
                    Price = result;
                    IsLoading = false;
                };

                priceWorker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// wm_concat joins the names of the partitions that share area_id, discount and volumetric
        /// method into one comma-separated AREA_NAME. discount is shown as a percent string, in the
        /// same way as fuel_fee.
        /// </summary>
        public void PriceSelected()
        {
            var sql = @"select t.area_id,wm_concat(t.name) as area_name,
                                   (case
                                     when t.discount is null or t.discount = 0 then
                                      null
                                     else
                                      (t.discount * 100) || '%'
                                   end) as discount,
                                     t.VOLUMETRIC_METHOD from t_area t where t.price_id = ? group by t.area_id,t.discount,t.VOLUMETRIC_METHOD";
            var worker = new BackgroundWorker();
            worker.DoWork += delegate (object sender, DoWorkEventArgs e)
            {
                IsLoading = true;
                // PriceId is read when the worker runs, not when the method is called.
                e.Result = DataRequest.Query(sql, new object[] { PriceId }, DataColumnUtils.IsSelectedDefaultFalse);
            };
            worker.RunWorkerCompleted += delegate (object sender, RunWorkerCompletedEventArgs e)
            {
                if (e.Error != null)
                {
                    IsLoading = false;
                    MessageBox.Show(e.Error.Message);
                    return;
                }
                Area = (DataTable)e.Result;
                // Selecting index 0 only sets the view selection. Items are loaded by AreaSelected
                // or LoadPriceItem, not here.
                AreaSelectedIndex = 0;
                IsLoading = false;
            };
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Loading items needs PriceId, AreaId and CargoType all set, so this relies on AreaId
        /// already holding the new selection.
        /// </summary>
        public void AreaSelected()
        {
            LoadPriceItem();
        }

        /// <summary>
        /// Runs synchronously on the calling thread, unlike Query and PriceSelected, so callers
        /// such as Save see the new PriceItem as soon as it returns.
        /// </summary>
        public void LoadPriceItem()
        {
            var sql = @"
                        select t.price_id,
                               t.area_id,
                               t.cargo_type,
                               t.id,
                               t.begin_weight,
                               t.end_weight,
                               t.price,
                               t.price_type,
                               t.unit_weight,
                               t.unit_price
                          from t_price_item t
                         where t.price_id = ?
                           and t.area_id = ?
                           and t.cargo_type = ?
                      order by t.begin_weight
                        ";
            PriceItem = DataRequest.Query(sql, new object[] { PriceId, AreaId, CargoType },
                DataColumnUtils.IsSelectedDefaultFalse);
        }

        /// <summary>
        /// Copies the selected row into the edit fields. With no row it clears them, sets
        /// PriceItemId to null so the next Save adds an item, and sets PriceType to 0 so only the
        /// total-price field is shown.
        /// </summary>
        public void PriceItemSelectionChanged()
        {
            if (Row == null)
            {
                PriceItemId = null;
                PriceType = 0;
                BeginWeight = null;
                EndWeight = null;
                PriceValue = null;
                UnitWeight = null;
                UnitPrice = null;
            }
            else
            {
                PriceItemId = Converter.Convert<int?>(_row["ID"]);
                PriceType = Converter.Convert<int?>(_row["PRICE_TYPE"]);
                BeginWeight = Converter.Convert<decimal?>(_row["BEGIN_WEIGHT"]);
                EndWeight = Converter.Convert<decimal?>(_row["END_WEIGHT"]);
                PriceValue = Converter.Convert<decimal?>(_row["PRICE"]);
                UnitWeight = Converter.Convert<decimal?>(_row["UNIT_WEIGHT"]);
                UnitPrice = Converter.Convert<decimal?>(_row["UNIT_PRICE"]);
            }
        }

        /// <summary>
        /// Selection checks run in order: price list, then partition, then cargo type, and only the
        /// first missing one is reported. After that, PriceItemId decides between the add and the
        /// update request.
        /// </summary>
        public void Save()
        {
            if (!PriceId.HasValue)
            {
                MessageBox.Show(Language.Get("Lang.Alert.Select", "Lang.PriceList"));
            }
            else if (!AreaId.HasValue)
            {
                MessageBox.Show(Language.Get("Lang.Alert.Select", "Lang.Partition"));
            }
            else if (!CargoType.HasValue)
            {
                MessageBox.Show(Language.Get("Lang.Alert.Select", "Lang.CargoType"));
            }
            else if (!PriceItemId.HasValue)
            {
                // The add payload sends 0 for missing price, unit weight and unit price, and an
                // empty string as priceItemId.
                var data = new
                {
                    priceId = PriceId,
                    areaId = AreaId,
                    cargoType = CargoType,
                    beginWeight = BeginWeight,
                    endWeight = EndWeight,
                    price = PriceValue ?? 0,
                    priceType = PriceType,
                    unitWeight = UnitWeight ?? 0,
                    unitPrice = UnitPrice ?? 0,
                    priceItemId = ""
                };
                // Begin weight, end weight and price type are checked after the payload is built,
                // and any one of them missing stops the save.
                if (!data.beginWeight.HasValue)
                {
                    MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.WeightBegin"));
                    return;
                }

                if (!data.endWeight.HasValue)
                {
                    MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.WeightEnd"));
                    return;
                }

                if (!data.priceType.HasValue)
                {
                    MessageBox.Show("Invalid price type");
                    return;
                }

                var dataStr = JsonConvert.SerializeObject(data);
                // Posts synchronously on the calling thread. Only the status text "success" counts
                // as success.
                var result = DataRequest.Post<int?>("/price/addItem", dataStr);
                if (result.Status == "success")
                {
                    Toast.Show(Language.Get("Lang.SaveSuccess"));
                    // Reloads first, then re-reads Row into the form, so the edit fields match
                    // whatever row is selected after the reload.
                    LoadPriceItem();
                    PriceItemSelectionChanged();
                }
                else
                {
                    MessageBox.Show(Language.Get("Lang.SaveFailed") + " " + result.Message);
                }
            }
            else
            {
                // The update payload sends the fields exactly as they are, nulls included, without
                // the required-field checks of the add path.
                var data = new
                {
                    priceItemId = PriceItemId,
                    priceId = PriceId,
                    areaId = AreaId,
                    cargoType = CargoType,
                    beginWeight = BeginWeight,
                    endWeight = EndWeight,
                    price = PriceValue,
                    priceType = PriceType,
                    unitWeight = UnitWeight,
                    unitPrice = UnitPrice
                };
                var dataStr = JsonConvert.SerializeObject(data);
                var result = DataRequest.Post<int?>("/price/updateItem", dataStr);
                if (result.Status == "success")
                {
                    Toast.Show(Language.Get("Lang.SaveSuccess"));
                    LoadPriceItem();
                    PriceItemSelectionChanged();
                }
                else
                {
                    MessageBox.Show(Language.Get("Lang.SaveFailed") + " " + result.Message);
                }
            }
        }

        /// <summary>
        /// Only resets the selected index, which flips IsAdd and IsModify. The edit fields and
        /// PriceItemId keep their values.
        /// </summary>
        public void Clear()
        {
            PriceItemSelectedIndex = -1;
        }

        /// <summary>
        /// Asks the server to price a shipment of the entered weight into the selected partition.
        /// Any exception, including a failed conversion of Weight, is caught and shown in full.
        /// </summary>
        public void Trial()
        {
            try
            {
                if (AreaRow == null || !PriceId.HasValue)
                {
                    return;
                }
                // AREA_NAME may hold several comma-joined names, and only the first is sent. For
                // example, "A,B" sends "A".
                var areaName = AreaRow["AREA_NAME"].ToString().Split(',');
                var data = new
                {
                    priceId = PriceId,
                    cargoType = CargoType,
                    weight = Converter.Convert<decimal>(Weight),
                    area = areaName[0],
                };
                var dataStr = JsonConvert.SerializeObject(data);

                var result = DataAccess.DataRequest.Post<List<Dictionary<string, string>>>("/order/price/detail", dataStr);
                if (result.Status == "success")
                {
                    // Every item carrying totalAmount overwrites ReturnPrice, so the last one in
                    // the response wins.
                    foreach (var item in result.Data)
                    {
                        if (item.ContainsKey("totalAmount"))
                        {
                            ReturnPrice = Converter.Convert<decimal>(item["totalAmount"]);
                        }
                    }
                }
                else
                {
                    MessageBox.Show(Language.Get("Lang.Failed") + " " + result.Message);
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString());
            }
        }

        /// <summary>
        /// A null Id opens the edit window for a new list. The list is reloaded only when the
        /// dialog returns true.
        /// </summary>
        public void Create()
        {
            var dlg = new PriceListEditWindow();
            (dlg.DataContext as PriceListEditViewModel).Id = null;
            if (dlg.ShowDialog() == true)
            {
                Query("");
            }
        }

        /// <summary>
        /// The list is reloaded after the dialog closes, whatever its result.
        /// </summary>
        public void Modify()
        {
            if (!PriceId.HasValue)
            {
                MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                return;
            }
            var dlg = new PriceListEditWindow();
            (dlg.DataContext as PriceListEditViewModel).Id = PriceId;
            dlg.ShowDialog();
            Query("");
        }

        /// <summary>
        /// Posts the selected list id with modify set to 1, then reloads all lists on success so
        /// the copy appears.
        /// </summary>
        public void Copy()
        {
            if (!PriceId.HasValue)
            {
                MessageBox.Show(Language.Get("Lang.Tips.SelectedItemRequired"));
                return;
            }
            var data = new
            {
                id = PriceId,
                modify = 1
            };
            var dataStr = JsonConvert.SerializeObject(data);
            var result = DataRequest.Post<int?>("/price/copy", dataStr);
            if (result.Status == "success")
            {
                Toast.Show(Language.Get("Lang.DoSuccess"));
                Query("");
            }
            else
            {
                MessageBox.Show(Language.Get("Lang.DoFailed") + " " + result.Message);
            }
        }

        /// <summary>
        /// After the area dialog closes, the partitions of the same list are reloaded, since the
        /// dialog may have changed them.
        /// </summary>
        public void AreaSetting()
        {
            if (!PriceId.HasValue)
            {
                MessageBox.Show(Language.Get("Lang.Alert.Select", "Lang.PriceList"));
                return;
            }
            var dlg = new PriceListAreaSettingWindow();
            (dlg.DataContext as PriceListAreaSettingViewModel).Id = PriceId.Value;
            dlg.ShowDialog();
            PriceSelected();
        }

        /// <summary>
        /// The payload is a one-element array, for example [{"id":12}]. It is posted only after the
        /// user confirms with OK.
        /// </summary>
        public void PriceDelete()
        {
            if (!PriceId.HasValue)
            {
                MessageBox.Show(Language.Get("Lang.Tips.SelectedItemRequired"));
                return;
            }
            var model = new List<object>();
            var item = new Dictionary<string, long>();
            item.Add("id", PriceId.Value);
            model.Add(item);
            var data = JsonConvert.SerializeObject(model);
            var result = MessageBox.Show(Language.Get("Lang.Alert.ConfirmDeleteSelected", "Lang.Permission.R_Price"),
                Language.Get("Lang.Title.Alert"), MessageBoxButton.OKCancel, MessageBoxImage.Question);
            if (result == MessageBoxResult.OK)
            {
                var apiResult = DataRequest.Post<int?>("/price/delete", data);
                if (apiResult.Status == "success")
                {
                    Toast.Show(Language.Get("Lang.DeleteSuccess"));
                    // Matching rows are collected with ToList before removal, because removing
                    // rows from a DataTable while enumerating it throws. The list is updated
                    // locally instead of by a new query.
                    var rows = Price.AsEnumerable().Where(i => Converter.Convert<int?>(i["ID"]) == PriceId).ToList();
                    foreach (var row in rows)
                    {
                        Price.Rows.Remove(row);
                    }
                }
                else
                {
                    MessageBox.Show(Language.Get("Lang.DeleteFailed") + " " + apiResult.Message);
                }
            }
        }

        /// <summary>
        /// Deletes the selected item right away with no confirmation prompt, using the same
        /// one-element id array format as PriceDelete.
        /// </summary>
        public void PriceItemsDelete()
        {
            if (Row == null)
            {
                MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                return;
            }

            var model = new List<object>();
            var item = new Dictionary<string, long>();
            item.Add("id", Converter.Convert<long>(Row["ID"]));
            model.Add(item);
            var data = JsonConvert.SerializeObject(model);
            var result = DataRequest.Post<int?>("/price/deleteItem", data);
            if (result.Status == "success")
            {
                Toast.Show(Language.Get("Lang.DeleteSuccess"));
                // The item's own price, area and cargo ids are copied into the selection before
                // reloading, so LoadPriceItem lists the group the deleted item belonged to. Row is
                // read before PriceItem is replaced.
                PriceId = Converter.Convert<int?>(Row["PRICE_ID"]);
                AreaId = Converter.Convert<int?>(Row["AREA_ID"]);
                CargoType = Converter.Convert<int?>(Row["CARGO_TYPE"]);
                LoadPriceItem();
            }
            else
            {
                MessageBox.Show(Language.Get("Lang.DeleteFailed") + " " + result.Message);
            }
        }

        /// <summary>
        /// Requires a price list and a cargo type but not a partition, because each imported row
        /// carries its own partition value.
        /// </summary>
        public void Import(string type)
        {
            if (!PriceId.HasValue)
            {
                MessageBox.Show(Language.Get("Lang.Alert.Select", "Lang.PriceList"));
                return;
            }

            if (!CargoType.HasValue)
            {
                MessageBox.Show(Language.Get("Lang.Alert.Select", "Lang.CargoType"));
                return;
            }

            var ofd = new OpenFileDialog();
            ofd.Filter = "Excel文件|*.xls;*.xlsx";
            if (ofd.ShowDialog() == true)
            {
                // Maps the localized column headers of the sheet to the table column names read
                // below. IsSelected maps to itself.
                var config = new Dictionary<string, string>()
                {
                    {"IsSelected", "IsSelected"},
                    {
                        Language.Get("Lang.WeightBegin"), "BEGIN_WEIGHT"
                    },
                    {
                        Language.Get("Lang.WeightEnd"), "END_WEIGHT"
                    },
                    {
                        Language.Get("Lang.Price"), "PRICE"
                    },
                    {
                        Language.Get("Lang.Types"), "PRICE_TYPE"
                    },
                    {
                        Language.Get("Lang.UnitWeight"), "UNIT_WEIGHT"
                    },
                    {
                        Language.Get("Lang.UnitPrice"), "UNIT_PRICE"
                    },
                    {Language.Get("Lang.Partition"),"AREA_ID"}
                };
                DataTable table;
                // The "ImportMore" command parameter is the only case that passes the extra "Area"
                // argument to ExcelHelper.
                if (type == "ImportMore")
                {
                    table = ExcelHelper.ExcelToTable(ofd.FileName, config, "Area");
                }
                else
                {
                    table = ExcelHelper.ExcelToTable(ofd.FileName, config);
                }

                var model = new List<object>();
                foreach (DataRow row in table.Rows)
                {
                    // Maps the four fixed type labels in the sheet to codes 0 to 3, and any other
                    // text to null. The code is written to the PriceType property, so after the
                    // loop PriceType holds the last row's code and the visibility fields follow
                    // it.
                    switch (row["PRICE_TYPE"] as string)
                    {
                        case "速查":
                            PriceType = 0;
                            break;
                        case "总乘":
                            PriceType = 1;
                            break;
                        case "递增":
                            PriceType = 2;
                            break;
                        case "直乘":
                            PriceType = 3;
                            break;
                        default:
                            PriceType = null;
                            break;
                    }

                    // Each row becomes one add payload with an empty priceItemId. Unlike Save,
                    // missing numbers stay null.
                    var data = new
                    {
                        priceId = PriceId,
                        areaId = Converter.Convert<decimal?>(row["AREA_ID"]),
                        cargoType = CargoType,
                        beginWeight = Converter.Convert<decimal?>(row["BEGIN_WEIGHT"]),
                        endWeight = Converter.Convert<decimal?>(row["END_WEIGHT"]),
                        price = Converter.Convert<decimal?>(row["PRICE"]),
                        priceType = PriceType,
                        unitWeight = Converter.Convert<decimal?>(row["UNIT_WEIGHT"]),
                        unitPrice = Converter.Convert<decimal?>(row["UNIT_PRICE"]),
                        priceItemId = ""
                    };
                    model.Add(data);
                }

                // The whole sheet is parsed before the prompt. Cancel discards the parsed rows
                // without sending anything.
                var result = MessageBox.Show(Language.Get("Lang.ConfirmExportAll"), Language.Get("Lang.Title.Alert"),
                    MessageBoxButton.OKCancel, MessageBoxImage.Question);
                if (result == MessageBoxResult.OK)
                {
                    // All rows go in one batch request, so the server answers with a single status
                    // for the whole import.
                    var dataStr = JsonConvert.SerializeObject(model);
                    var apiResult = DataRequest.Post<int?>("/price/addBatchItem", dataStr);
                    if (apiResult.Status == "success")
                    {
                        Toast.Show(Language.Get("Lang.SaveSuccess"));
                        LoadPriceItem();
                        PriceItemSelectionChanged();
                    }
                    else
                    {
                        MessageBox.Show(Language.Get("Lang.SaveFailed") + " " + apiResult.Message);
                    }
                }
            }
        }

        /// <summary>
        /// The chosen template name is both the template identifier and the file name under the
        /// ExcelTemplate folder of the current directory.
        /// </summary>
        public void DownloadTemplate()
        {
            var dlg = new PriceTemplateWindow();
            dlg.ShowDialog();
            if (dlg.DialogResult == true)
            {
                var templateType = (dlg.DataContext as PriceTemplateViewModel).PriceTemplate;
                var downFile = Environment.CurrentDirectory + "\\ExcelTemplate\\" + templateType;
                ExportUtils.DownloadTemplate(templateType, downFile);
            }
        }

        /// <summary>
        /// Same as an empty search: reloads every price list with no name filter.
        /// </summary>
        public void Refresh()
        {
            Query("");
        }
    }
}
