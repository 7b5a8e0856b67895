using System;

/// <summary>
/// Inspector hints for EnemyConfig; they only label fields in the editor.
/// </summary>
public class NamedArrayAttribute : Attribute
{
    public readonly string[] names;
    public readonly string prefix;

    public NamedArrayAttribute(string[] names, string prefix)
    {
        this.names = names;
        this.prefix = prefix;
    }
}

public class EnumButtonsAttribute : Attribute
{
    public readonly string label;

    public EnumButtonsAttribute(string label = null)
    {
        this.label = label;
    }
}

public class IntButtonsAttribute : Attribute
{
    public readonly int min;
    public readonly int max;
    public readonly string label;
    public readonly bool toggleFalse;

    public IntButtonsAttribute(int min, int max, string label, bool toggleFalse = false)
    {
        this.min = min;
        this.max = max;
        this.label = label;
        this.toggleFalse = toggleFalse;
    }
}
