using System;

namespace Sitecore.DALSALIA.Diagnostic
{
    public class Assert
    {
        public static void ArgumentNotNull(object argument, string message)
        {
            if (argument == null)
            {
                if (message != null)
                    throw new ArgumentNullException(message, "argument");
                throw new ArgumentNullException("argument", "Null object is not allowed");
            }
        }

        public static void ArgumentNotNullOrEmpty(string argument, string message)
        {
            if (string.IsNullOrEmpty(argument))
            {
                if (argument == null)
                {
                    if (message != null)
                        throw new ArgumentNullException(message, "argument");
                    throw new ArgumentNullException("argument", "Null string is not allowed");
                }
                if (message != null)
                    throw new ArgumentNullException(message, "argument");
                throw new ArgumentNullException("argument", "Empty strings is not allowed.");
            }
        }

        public static void IsTrue(bool initialized, string message)
        {
            if (!initialized)
            {                
                throw new InvalidOperationException(message);
            }
        }

        public static void IsFalse(bool initialized, string message)
        {
            if (initialized)
            {
                throw new InvalidOperationException(message);
            }
        }

        public static void IsNotNull<T>(T reference, string message) where T : class
        {
            IsFalse(reference == null, message);
        }

        public static void IsNull<T>(T instance, string message) where T : class
        {
            IsTrue(instance == null, message);
        }  
    }
}
