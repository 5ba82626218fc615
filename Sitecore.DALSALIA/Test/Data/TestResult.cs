/*
 * Outcome of a test: either the shared success instance or a failure that wraps an exception. The
 * private constructor builds SuccessfulTestResult, so a successful result is obtained only through
 * that field. The public constructor requires a non-null exception and sets IsOk to false. Message
 * returns the exception's message, or an empty string on success.
 */
namespace Sitecore.DALSALIA.Test.Data
{
    #region

    using System;

    using Sitecore.DALSALIA.Diagnostic;

    #endregion

    public class TestResult
    {
        #region Static Fields

        public static TestResult SuccessfulTestResult = new TestResult();

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Test not succeed
        /// </summary>
        /// <param name="ex"></param>
        public TestResult(Exception ex)
        {
            Assert.ArgumentNotNull(ex, "ex");

            this.IsOk = false;
            this.Exception = ex;
        }

        private TestResult()
        {
            this.IsOk = true;
            this.Exception = null;
        }

        #endregion

        #region Public Properties

        public Exception Exception { get; private set; }

        public bool IsOk { get; private set; }

        public string Message
        {
            get
            {
                if (this.Exception != null)
                {
                    return this.Exception.Message;
                }

                return string.Empty;
            }
        }

        #endregion
    }
}
