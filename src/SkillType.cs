/// <summary>
/// Three skill kinds; a zero or unset value reads as Active.
/// </summary>
public enum SkillType
{
    Active,
    Passive,
    SelfBuff
}
