/*
 * Backs the dialog that creates a price list (Id null) or modifies the one whose Id is set; Save
 * posts the fields of t_price to the create or modify endpoint and closes with DialogResult true.
 */
using System.Collections.Generic;
using System.Windows;
using Common.Utils;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;

namespace Common.Price.ViewModels
{
    /// <summary>
    /// 价格表编辑模型
    /// </summary>
    public class PriceListEditViewModel : NotificationObject
    {
        private int? _id;
        private Dictionary<string, object> _data = new Dictionary<string, object>();

        public DelegateCommand<Window> SaveCommand { get; private set; }

        public DelegateCommand<Window> CancelCommand { get; private set; }

        /// <summary>
        /// 价格表ID，有值时加载该价格表
        /// </summary>
        public int? Id
        {
            get { return _id; }
            set
            {
                _id = value;
                RaisePropertyChanged("Id");
                // Setting Id reloads Data at once, replacing any edits made so far.
                Query();
            }
        }

        /// <summary>
        /// 价格表数据
        /// </summary>
        public Dictionary<string, object> Data
        {
            get { return _data; }
            set { _data = value; RaisePropertyChanged("Data"); }
        }

        public PriceListEditViewModel()
        {
            SaveCommand = new DelegateCommand<Window>(Save);
            CancelCommand = new DelegateCommand<Window>(win => win.Close());
            // With Id null the query matches no row. Because withColumns is true, Data still gets
            // every field as a null entry, so the new-list form binds to empty values and Save
            // finds all keys.
            Query();
        }

        public void Query()
        {
            string sql = "select t.id,t.name,t.customs_fee,t.fuel_fee,t.pick_fee,t.ship_fee,t.pack_fee,t.check_fee,t.other_fee from t_price t where t.id = ?";
            // Keys come back upper-cased, for example CUSTOMS_FEE, which is why Save reads
            // Data["NAME"] and the fees in that form.
            Data = DataAccess.DataRequest.QueryDictionary(sql, new object[] { Id }, true);
        }

        public void Save(Window win)
        {
            // Empty fee cells convert to null, not 0, and type is always sent as 1. A fee that is
            // not numeric text throws from Convert before the name check is reached.
            var data = new
            {
                id = Id,
                name = Data["NAME"].Convert<string>(),
                type = 1,
                customsFee = Data["CUSTOMS_FEE"].Convert<decimal?>(),
                fuelFee = Data["FUEL_FEE"].Convert<decimal?>(),
                pickFee = Data["PICK_FEE"].Convert<decimal?>(),
                shipFee = Data["SHIP_FEE"].Convert<decimal?>(),
                packFee = Data["PACK_FEE"].Convert<decimal?>(),
                checkFee = Data["CHECK_FEE"].Convert<decimal?>(),
                otherFee = Data["OTHER_FEE"].Convert<decimal?>()
            };
            if (string.IsNullOrWhiteSpace(data.name))
            {
                MessageBox.Show(Common.Price.Data.Language.Get("Lang.Alert.Required", "Lang.Name"));
                return;
            }
            // Id decides between create and update. The reply's Data, parsed as int?, is not used.
            var result = DataAccess.DataRequest.Post<int?>(Id.HasValue ? "/price/update" : "/price/add", JsonConvert.SerializeObject(data));
            if (result.Status == "success")
            {
                Toast.Show(Common.Price.Data.Language.Get("Lang.SaveSuccess"));
                // Setting DialogResult closes a window shown with ShowDialog, and the caller sees
                // true. On failure the dialog stays open for another try.
                win.DialogResult = true;
            }
            else
            {
                MessageBox.Show(Common.Price.Data.Language.Get("Lang.SaveFailed") + " " + result.Message);
            }
        }
    }
}
