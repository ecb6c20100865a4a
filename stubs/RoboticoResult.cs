// Stand-in for the Robotico.Result package, not served here: only the members this project calls.
namespace Robotico.Result.Errors
{
    public interface IError
    {
        string Message { get; }
    }

    public sealed record Error(string Message) : IError;
}

namespace Robotico.Result
{
    using Robotico.Result.Errors;

    public class Result(IError? failure)
    {
        public static Result Success() => new(null);

        public static Result<T> Success<T>(T value) => new(value, null);

        public bool IsSuccess(out IError? error) => (error = failure) is null;
    }

    public sealed class Result<T>(T? value, IError? failure) : Result(failure)
    {
        public T? Value => value;

        public bool IsSuccess(out T? value, out IError? error)
        {
            value = Value;
            return IsSuccess(out error);
        }
    }
}
