/*
 * Wraps a single FullWordModel under Result, the one-item counterpart of FullWordListArrayModel.
 */
namespace DailyWord.Models
{
    public class FullWordResultModel
    {
        public FullWordModel Result { get; set; }

        public FullWordResultModel()
        {

        }
    }
}
