/*
 * Holds full word records: a wrapper whose Result carries a list of entries, each with an ID,
 * word, meaning, sentence text and a date.
 */
using System;
using System.Collections.Generic;

namespace DailyWord.Models
{
    public class FullWordListArrayModel
    {
        /// <summary>
        /// Result stays null until assigned, because the constructor does not create the list.
        /// </summary>
        public List<FullWordModel> Result { get; set; }

        public FullWordListArrayModel()
        {

        }
    }
    public class FullWordModel
    {
        public int WordID { get; set; }
        public string Word { get; set; }
        public string WordMeaning { get; set; }
        public string WordSentence { get; set; }
        public DateTime WordDate { get; set; }


        public FullWordModel()
        {

        }
    }
}
