/*
 * Tests a Guid against its default (Guid.Empty) and treats any other value as valid.
 */
using System;

namespace Sidelines.App.Extensions
{
    public static class GuidExtensions
    {
        public static bool IsValid(this Guid g) => g != default;

        public static bool NotValid(this Guid g) => g == default;
    }
}
