/*
 * One destination, given by its name and code.
 */
namespace Common.Price.Models
{
    /// <summary>
    /// 目的地
    /// </summary>
    public class DestinationModel
    {
        public string Name { get; set; }

        public string Code { get; set; }
    }
}
