namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    using System;

    /// <summary>
    /// Closed time range where both ends count as inside. The constructor guarantees Start &lt;=
    /// End.
    /// </summary>
    public class DateTimeRange
    {
        public DateTimeRange(DateTime start, DateTime end)
        {
            // Equal edges are allowed and give a range of a single instant.
            if (start > end)
                throw new Exception("Invalid range edges.");

            this.Start = start;
            this.End = end;
        }

        public DateTime Start { get; private set; }
        public DateTime End { get; private set; }

        /// <summary>
        /// Check if two DateTimeRanges are equal.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns>true if both start and end are of the given range</returns>
        public override bool Equals(object obj)
        {
            if (obj is DateTimeRange)
            {
                DateTimeRange that = (DateTimeRange)(obj);
                return (this.Start == that.Start && this.End == that.End);
            }

            // A non-range argument falls back to reference equality.
            return base.Equals(obj);
        }

        /// <summary>
        /// Yeah, got to get rid of compiler warning.
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            return unchecked(this.Start.GetHashCode() * 397 ^ this.End.GetHashCode());
        }

        /// <summary>
        /// check if range intersectes with the given range
        /// </summary>
        /// <param name="range"></param>
        /// <returns></returns>
        public bool Intersects(DateTimeRange range)
        {
            // Ranges that only touch at an edge count as intersecting.
            return this.GetIntersectionType(range) != DateTimeRangeIntersectionType.None;
        }

        /// <summary>
        /// Check if a given DateTime is in this range.
        /// </summary>
        /// <param name="date"></param>
        /// <returns>true if given date is in the range</returns>
        public bool IsInRange(DateTime date)
        {
            return date >= this.Start && date <= this.End;
        }

        /// <summary>
        /// Determine how two ranges intersect based on the end points.
        /// </summary>
        /// <param name="range"></param>
        /// <returns>the kind of intersection between the two ranges</returns>
        public DateTimeRangeIntersectionType GetIntersectionType(DateTimeRange range)
        {
            // == is reference equality here, so two separate ranges with equal edges fall through
            // to ContainedInRange. The branch order matters: containment is checked before the
            // one-sided cases.
            if (this == range) return DateTimeRangeIntersectionType.RangesEqauled;
            else if (this.IsInRange(range.Start) && this.IsInRange(range.End))
                return DateTimeRangeIntersectionType.ContainedInRange;
            else if (this.IsInRange(range.Start))
                return DateTimeRangeIntersectionType.StartsInRange;
            else if (this.IsInRange(range.End))
                return DateTimeRangeIntersectionType.EndsInRange;
            else if (range.IsInRange(this.Start) && range.IsInRange(this.End))
                return DateTimeRangeIntersectionType.ContainsRange;
            else return DateTimeRangeIntersectionType.None;
        }

        /// <summary>
        /// Generate a range that is the intersection of two ranges based on the end points.
        /// </summary>
        public DateTimeRange GetIntersection(DateTimeRange range)
        {
            // With 1..10 as this and 5..15 as the argument, the result is StartsInRange and the
            // intersection is 5..10. Equal or contained ranges return the argument instance
            // itself, and no overlap returns null.
            DateTimeRangeIntersectionType intersectionType = this.GetIntersectionType(range);
            if (intersectionType == DateTimeRangeIntersectionType.RangesEqauled
                || intersectionType == DateTimeRangeIntersectionType.ContainedInRange
            )
                return range;
            else if (intersectionType == DateTimeRangeIntersectionType.StartsInRange)
                return new DateTimeRange(range.Start, this.End);
            else if (intersectionType == DateTimeRangeIntersectionType.EndsInRange)
                return new DateTimeRange(this.Start, range.End);
            else if (intersectionType == DateTimeRangeIntersectionType.ContainsRange)
                return this;
            else
                return null;
        }

        public override string ToString()
        {
            return this.Start.ToString() + " - " + this.End.ToString();
        }
    }
}
