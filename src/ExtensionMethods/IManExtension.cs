/*
 * Extension methods on Transaction. One decides whether a field holds a settable single value; the
 * other wraps the three-argument SetFieldValue with its last argument fixed to true.
 */
using Realisable.Data.Transform;
using Realisable.Utils;
using System;
using System.Collections;

namespace ObviNo.Connectors45.Cisco.ExtensionMethods
{
    public static class IManExtension
    {
        public static bool CanFieldBeSet(this Transaction transaction, String fieldName)
        {
            // Both checks must pass before the value is read at all.
            bool tRes=transaction.HasField(fieldName) && transaction.IsFieldSet(fieldName);
            if (tRes == true)
            {
                object tVal = transaction.GetValue(fieldName);

                // A field that is set but holds an ArrayList counts as not settable.
                tRes = !(tVal is ArrayList);

            }
            return tRes;
        }

        public static void SetFieldValue(this Transaction transaction, String fieldName, Object value)
        {
            transaction.SetFieldValue(fieldName, value, true);
        }
    }
}
