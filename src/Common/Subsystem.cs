namespace TameCraft.Common
{
    /// <summary>
    /// The TameCraft subsystems, named in every log line.
    /// </summary>
    public enum Subsystem
    {
        /// <summary>
        /// Each member's name is printed inside the log tag as written, so renaming a member
        /// changes every log line for that subsystem.
        /// </summary>
        Husbandry,
        Taming,
        Affection,
        Breeding,
        Pregnancy,
        Offspring,
        Genetics,
        Persistence
    }
}
