// A stand-in for the app store: there is none on the desktop, so every purchase answers unpaid.
// Only a test's own call to AnswerPaid makes it answer paid.
using System;

namespace DORRATRO
{
    public class AppStore
    {
        private bool m_answersPaid;

        /// <summary>
        /// For tests alone: makes later purchases answer paid.
        /// </summary>
        public void AnswerPaid(bool paid)
        {
            m_answersPaid = paid;
        }

        public void MakePurchase(string id, Action<bool> callback)
        {
            Console.WriteLine("App store stand-in: purchase '" + id + "' answers " + (m_answersPaid ? "paid" : "unpaid"));
            if (callback != null)
            {
                callback(m_answersPaid);
            }
        }
    }
}
