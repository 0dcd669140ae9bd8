/*
 * Holds the values of one area record as plain public fields, such as its name, size and weight
 * limits, and owning price id.
 */
namespace Common.Price.ViewModels
{
    public class AreaAddParam
    {
        public int areaId;
        public string name;
        public string memo;
        public string estimatedTime;
        public decimal weightLimit;
        public decimal lengthLimit;
        public decimal volumeLimit;
        public int priceId;
        public string description;
    }
}
