/// <summary>
/// A step of the interpreted code: a Command or a Loop.
/// </summary>
public interface ICodeStep
{
}
