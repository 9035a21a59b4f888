/// <summary>
/// Skill indexes by name, for Skills.GetSkillLevel.
/// </summary>
public enum SkillEnum
{
    Speed = 1
}
