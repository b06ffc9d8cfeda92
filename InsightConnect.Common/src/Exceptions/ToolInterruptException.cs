/*
 * Defines a separate exception type so tool interruptions can be thrown and caught apart from
 * other errors, with the three usual constructors passing straight through to Exception.
 */
using System;

namespace InsightConnect.Common.Exceptions;

public class ToolInterruptException : Exception
{
    public ToolInterruptException()
    {
    }

    public ToolInterruptException(string message) : base(message)
    {
    }

    public ToolInterruptException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
