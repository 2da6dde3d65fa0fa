// Working replacement of the platform framework (stubs/, see README): operation results.
using System;

namespace Welririx.Core
{
    /// <summary>How serious a result is; everything above NoDataFound is not a success.</summary>
    public enum ResultSeverity
    {
        Success = 0,
        NoDataFound = 1,
        Notification = 2,
        Warning = 3,
        Validation = 4,
        ValidationError = 5,
        Error = 6,
        Fatal = 7
    }

    /// <summary>
    /// The outcome of an operation. Immutable: <c>a + b</c> gives a new result that carries the more
    /// serious of the two (on a tie, the later one's code and message).
    /// </summary>
    public class Result
    {
        /// <summary>Code of a load that found nothing.</summary>
        public const long NoDataFoundCode = 2000L;

        public Result(object source, long code, ResultSeverity severity, string message)
        {
            Source = source;
            Code = code;
            Severity = severity;
            Message = message;
        }

        public Result(long code, ResultSeverity severity, string message) : this(null, code, severity, message) { }

        public static Result Success { get { return new Result(null, 0L, ResultSeverity.Success, null); } }

        public static Result NoDataFound(object source, string message)
        {
            return new Result(source, NoDataFoundCode, ResultSeverity.NoDataFound, message);
        }

        public object Source { get; private set; }
        public long Code { get; private set; }
        public ResultSeverity Severity { get; private set; }
        public string Message { get; private set; }

        public bool IsSuccess { get { return Severity <= ResultSeverity.NoDataFound; } }
        public bool IsNoDataFound { get { return Severity == ResultSeverity.NoDataFound; } }

        public static Result operator +(Result a, Result b)
        {
            if (b == null || (b.Severity == ResultSeverity.Success && b.Code == 0L)) return a ?? Success;
            if (a == null || b.Severity >= a.Severity) return b;
            return a;
        }

        public override string ToString()
        {
            return Severity + " " + Code + (Message != null ? ": " + Message : "");
        }
    }
}
