/*
 * Static guard checks that throw when a condition fails: ArgumentNullException for a null or empty
 * argument, and InvalidOperationException with the given message for IsTrue, IsFalse, IsNotNull
 * and IsNull.
 */
using System;

namespace Sitecore.DALSALIA.Diagnostic
{
    public class Assert
    {
        public static void ArgumentNotNull(object argument, string argumentName)
        {
            if (argument == null)
            {
                // With a name, the exception's parameter name is argumentName and its message is
                // the literal "argument"; without a name, the parameter name is "argument".
                if (argumentName != null)
                    throw new ArgumentNullException(argumentName, "argument");
                throw new ArgumentNullException("argument", "Null object is not allowed");
            }
        }

        public static void ArgumentNotNullOrEmpty(string argument, string argumentName)
        {
            if (string.IsNullOrEmpty(argument))
            {
                if (argument == null)
                {
                    if (argumentName != null)
                        throw new ArgumentNullException(argumentName, "argument");
                    throw new ArgumentNullException("argument", "Null string is not allowed");
                }
                // An empty string also throws ArgumentNullException; when a name is given, null
                // and empty throw the same exception with the same message.
                if (argumentName != null)
                    throw new ArgumentNullException(argumentName, "argument");
                throw new ArgumentNullException("argument", "Empty strings is not allowed.");
            }
        }

        public static void IsTrue(bool condition, string message)
        {
            if (!condition)
            {                
                throw new InvalidOperationException(message);
            }
        }

        public static void IsFalse(bool condition, string message)
        {
            if (condition)
            {
                throw new InvalidOperationException(message);
            }
        }

        public static void IsNotNull<T>(T reference, string message) where T : class
        {
            // IsNotNull and IsNull reduce to IsFalse and IsTrue on a null test, so they throw
            // InvalidOperationException, not ArgumentNullException.
            IsFalse(reference == null, message);
        }

        public static void IsNull<T>(T instance, string message) where T : class
        {
            IsTrue(instance == null, message);
        }  
    }
}
