namespace Eldelin.Client.Models
{
    /// <summary>
    /// Specified the type of "unit" (entity, track, etc) that is being edited or resolved or metadata assessed
    /// </summary>
    public enum EditUnitChoice
    {
        File,   // an individual file
        Meta,   // a unit of audio with associated metadata (directory, etc)
        Edit,   // an edit template
        Base,   // a generic entity representation of a unit containing a variety of possible data fields
        /// <summary>
        /// None is last, so default(EditUnitChoice) is File, not None.
        /// </summary>
        None,

    };
}
