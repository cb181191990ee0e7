/*
 * Holds three settable counters named Correct, Missed and New, all starting at zero.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace USHistoryFlashcards
{
    public class CardStatistics
    {
        public int Correct { get; set; }

        public int Missed { get; set; }

        public int New { get; set; }

        public CardStatistics()
        {
        }
    }
}
