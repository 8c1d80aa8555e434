using System;

namespace norroRex
{
    /// <summary>
    /// Three-way result that keeps Exception apart from a plain False.
    /// </summary>
    public enum ReturnStatus
    {
        True,
        False,
        Exception,
        // Other names that callers read for True: a setting that is on.
        Success = True,
        NotExist = True,
        NonUpdated = True
    }
}
