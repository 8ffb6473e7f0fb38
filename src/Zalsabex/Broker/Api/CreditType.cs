/*
 * Credit categories used by CreditRoleLite.Type, numbered 0 to 16 with no gaps, where Unknown is 0
 * and Arranger comes last at 16.
 */
namespace Zalsabex.Broker.Api
{
    public enum CreditType : int
    {
        Unknown = 0,
        Composer = 1,
        Conductor = 2,
        MainPerformer = 3,
        Performer = 4,
        Ensemble = 5,
        Production = 6,
        Publisher = 7,
        Lyricist = 8,
        Contributor = 9,
        Supervisor = 10,
        Speaker = 11,
        Writer = 12,
        Engineer = 13,
        Producer = 14,
        Other = 15,
        Arranger = 16,
    }
}
