/*
 * Marker exception with no message or data; only its type carries meaning.
 */
namespace LANBERO.Application.Common.Exceptions;

public class ForbiddenAccessException : Exception
{
    public ForbiddenAccessException()
    {
        
    }
}
