/*
 * Message-only exception type that can be caught separately from other exceptions.
 */
using System;

namespace Sidelines.App.Domain
{
    public class WarningEx : Exception
    {
        public WarningEx(string message) : base(message)
        { }
    }
}
