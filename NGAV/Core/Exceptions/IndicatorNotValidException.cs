/*
 * Plain exception type carrying an optional message, with no data beyond what Exception already
 * holds.
 */
using System;

namespace NGAV.Core.Exceptions
{
    public class IndicatorNotValidException : Exception
    {
        public IndicatorNotValidException() : base()
        {

        }

        public IndicatorNotValidException(string message) : base(message)
        {

        }
    }
}
