namespace Eldelin {
/// <summary>
/// Handles one request an RnetJsonServer received; jobj is the request's JSON object.
/// </summary>
public delegate void RnetJsonRequestHandler(RnetJsonRequestContext cx, object jobj);

/// <summary>
/// Told when an RnetJsonServer connection is created or destroyed.
/// </summary>
public delegate void RnetJsonConnectionHandler(RnetJsonConnection conn);
}
