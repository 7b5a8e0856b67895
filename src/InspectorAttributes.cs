using System;

/// <summary>
/// Inspector hints for EnemyConfig; they only label fields in the editor.
/// </summary>
public class NamedArrayAttribute : Attribute
{
    public NamedArrayAttribute(string[] names, string prefix) { }
}

public class EnumButtonsAttribute : Attribute
{
    public EnumButtonsAttribute(string label = null) { }
}

public class IntButtonsAttribute : Attribute
{
    public IntButtonsAttribute(int min, int max, string label, bool toggleFalse = false) { }
}
