/*
 * Wraps under Result a list of short WordsListModel entries that carry only an ID and the word
 * text.
 */
using System.Collections.Generic;

namespace DailyWord.Models
{
    public class GETWordList
    {
        public List<WordsListModel> Result { get; set; }

        public GETWordList()
        {

        }
    }
}
