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

// Imported by DestinationManagementViewModel, which uses nothing from them.
namespace Common.Price.Model { }
namespace Common.Controls { }
