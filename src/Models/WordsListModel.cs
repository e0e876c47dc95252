/*
 * Defines a short word entry with an ID and text, and a heading-labelled group that is itself a
 * list of such entries.
 */
using System.Collections.Generic;

namespace DailyWord.Models
{
    public class WordsListModel
    {
        public int WordID { get; set; }

        public string Word { get; set; }

        public WordsListModel()
        {

        }
    }
    public class WordsListModelGrouped : List<WordsListModel>
    {
        public string Heading { get; set; }

        /// <summary>
        /// Returns the group itself, not a copy, so adding or removing items through Word changes
        /// this list directly.
        /// </summary>
        public List<WordsListModel> Word { get { return this; } }

        public WordsListModelGrouped()
        {

        }
    }

}
