/*
 * Loads every destination row from DataProvider.LoadDestination and maps each to a
 * DestinationModel. A null or empty NAME or CODE becomes null through Convert.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Common.Price.Models;
using Common.Utils;

namespace Common.Price.Data
{
    /// <summary>
    /// 目的地数据源
    /// </summary>
    public class Destination
    {
        public IList<DestinationModel> ProvideValue()
        {
            return DataProvider.LoadDestination().AsEnumerable().Select(row => new DestinationModel
            {
                Name = row["NAME"].Convert<string>(),
                Code = row["CODE"].Convert<string>()
            }).ToList();
        }
    }
}
