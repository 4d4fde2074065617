/*
 * Marker exception with no message or data; catchers match on its type alone.
 */
namespace LANBERO.Application.Common.Exceptions;

public class NotFoundException : Exception
{
    public NotFoundException()
    {
        
    }
}
