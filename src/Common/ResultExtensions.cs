/*
 * Extension methods that save pending changes through the unit of work and turn the save outcome
 * into either a success result or an exception. Each For overload ignores its source result,
 * awaits SaveChangesAsync and passes the outcome to VerifyCommit, which throws on a failed save or
 * on zero rows written.
 */
using LANBERO.Domain.Exceptions;
using LANBERO.Domain.ValueObjects;

namespace LANBERO.Application.Common;

public static class ResultExtensions
{
    public static async Task<Result> For(this Result source, IUnitOfWork unitOfWork, object result)
    {
        VerifyCommit(await unitOfWork.SaveChangesAsync());
        return Result.Success(result);
    }

    public static async Task<Result<T>> For<T>(this Result<T> source, IUnitOfWork unitOfWork, T result)
    {
        VerifyCommit(await unitOfWork.SaveChangesAsync());
        return Result<T>.Success(result);
    }

        public static async Task For(this Result result, IUnitOfWork unitOfWork)
        {
            VerifyCommit(await unitOfWork.SaveChangesAsync());
        }

        internal static void VerifyCommit(Result<int> commit)
        {
            if (!commit.IsSuccess)
            {
                // A failed commit whose Value is 1010 becomes a DuplicateItemException, and any
                // other failure becomes a plain Exception with the commit's message.
                if(commit.Value == 1010)
                    throw new DuplicateItemException(commit.ErrorMessage ?? "");
                else
                    throw new Exception(commit.ErrorMessage);
            }
            // A save that succeeds but writes no rows also throws, so calling For with nothing
            // pending is an error.
            if (commit.Value == 0)
            {
                throw new Exception("No changes was made");
            }
        }
    }
