namespace Zendazo.Api;

/// <summary>Why an automation action failed.</summary>
public enum ActionError
{
    MissingParam,
    UnknownAction,
    ExecutionError,
    NoHandler,
    StaleTarget,
    NotVisible,
    Disabled,
    Busy,
    ModalBlocking,
    OutOfRange,
}
