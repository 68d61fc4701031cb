/*
 * Declares Unity property attributes that carry tooltip text, with or without a min/max range, and
 * a marker attribute with no data. It also declares a Field wrapper whose ToString returns the
 * string it was built with.
 */
using UnityEngine;

public  class AdvertiserOptInAttribute : PropertyAttribute {}

public class RangedTooltipAttribute : PropertyAttribute
{
    public readonly float min;
    public readonly float max;
    public readonly string text;

    public RangedTooltipAttribute(string text, float min, float max)
    {
        this.text = text;
        this.min = min;
        this.max = max;
    }
}

public class TooltipAttribute : PropertyAttribute
{
    public readonly string text;

    public TooltipAttribute(string text)
    {
        this.text = text;
    }
}

public class Field
{
    private readonly string parameter;

    public Field(string parameter)
    {
        this.parameter = parameter;
    }

    public override string ToString()
    {
        return parameter;
    }
}
