/*
 * Stores a span of years, months and days packed into one int: days in the low 5 bits, months in
 * the next 4, and years from bit 9 up. The component constructor normalizes with 30-day months and
 * 12-month years before packing. The int constructor and implicit conversions decode the bits as
 * given. Equality, hashing and ordering use the packed int, so a normalized span orders by years,
 * then months, then days.
 */
namespace Welrevel.Infrastructure;

public readonly struct DateSpan : IEquatable<DateSpan>, IComparable<DateSpan>
{
    private readonly int _value;

    public DateSpan(int value)
    {
        _value = value;

        // This is an arithmetic shift, so a negative value yields negative Years; Months takes 4
        // bits (0 to 15) and Days 5 bits (0 to 31), with no normalizing.
        Years = value >> 9;
        Months = (value >> 5) & 0xf;
        Days = value & 0x1f;
    }

    public DateSpan(int years, int months = 0, int days = 0)
    {
        if (years < 0) throw new ArgumentException("years can not less than 0", nameof(years));
        else if (months < 0) throw new ArgumentException("months can not less than 0", nameof(months));
        else if (days < 0) throw new ArgumentException("days can not less than 0", nameof(days));

        // Example: (0, 14, 45) rolls 45 days into 1 month and 15 days, then 15 months into 1 year
        // and 3 months, packing to 512 + 96 + 15 = 623.
        if (days >= 30)
        {
            months += (days / 30);
            days %= 30;
        }

        if (months >= 12)
        {
            years += months / 12;
            months %= 12;
        }

        _value = (years << 0x9) | (months << 0x5) | days;

        Years = years;
        Months = months;
        Days = days;
    }

    /// <summary>
    /// 获取年份部分
    /// </summary>
    public int Years { get; }

    //获取月份部分
    public int Months { get; }

    //获取天数部分
    public int Days { get; }

    /// <summary>
    /// 获取转换为月份的值总和
    /// </summary>
    public int TotalMonths
    {
        get
        {
            return Months + Years * 12;
        }
    }

    /// <summary>
    /// 获取转换为天数的值总和
    /// </summary>
    public int TotalDays
    {
        get
        {
            // Uses fixed 30-day months and 360-day years, so 1 year 2 months 3 days gives 423
            // rather than a calendar count.
            return Days + Months * 30 + Years * 360;
        }
    }

    public int CompareTo(DateSpan other)
    {
        return _value.CompareTo(other._value);
    }

    public bool Equals(DateSpan other)
    {
        return _value == other._value;
    }

    public override bool Equals(object? obj)
    {
        return obj is DateSpan other && Equals(other);
    }

    public override int GetHashCode()
    {
        return HashCode.Combine(_value);
    }

    public static bool operator ==(DateSpan left, DateSpan right)
    {
        return left.Equals(right);
    }

    public static bool operator !=(DateSpan left, DateSpan right)
    {
        return !(left == right);
    }

    public static bool operator <(DateSpan left, DateSpan right) => left.CompareTo(right) < 0;

    public static bool operator <=(DateSpan left, DateSpan right) => left.CompareTo(right) <= 0;

    public static bool operator >(DateSpan left, DateSpan right) => left.CompareTo(right) > 0;

    public static bool operator >=(DateSpan left, DateSpan right) => left.CompareTo(right) >= 0;

    public static implicit operator DateSpan(int value) => new DateSpan(value);

    public static implicit operator DateSpan(short value) => new DateSpan(value);

    public static implicit operator DateSpan(ushort value) => new DateSpan(value);

    /// <summary>
    /// Returns the packed value, so passing it back through the int constructor restores the same
    /// span.
    /// </summary>
    public static implicit operator int(DateSpan value) => value._value;

    public override string ToString()
    {
        var value = new System.Text.StringBuilder();
        // Zero parts are skipped and the remaining parts are joined with '-', so a zero span gives
        // an empty string.
        if (Years > 0)
        {
            value.Append(Years);
            value.Append('年');
        }

        if (Months > 0)
        {
            if (value.Length > 0)
            {
                value.Append('-');
            }

            value.Append(Months);
            value.Append('月');
        }

        if (Days > 0)
        {
            if (value.Length > 0)
            {
                value.Append('-');
            }

            value.Append(Days);
            value.Append('天');
        }

        return value.ToString();
    }
}
