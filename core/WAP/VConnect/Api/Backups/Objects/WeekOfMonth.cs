/*
 * Enum naming a week within a month, from First to Last.
 */
namespace SelbeLix.WAP.VConnect.Api.Backups.Objects
{
    using System;

    [Serializable]
    public enum WeekOfMonth
    {
        First,
        Second,
        Third,
        Fourth,
        Last
    }
}
