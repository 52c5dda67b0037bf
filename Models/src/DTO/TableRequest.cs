using System.Diagnostics;

namespace Models.DTO;

/// <summary>
/// Represents a request for a table
/// </summary>
[DebuggerDisplay("TableRequest: {Id}")]
public class TableRequest
{
    /// <summary>
    /// Gets or sets the unique identifier of the table
    /// or the request
    /// </summary>
    public Guid Id { get; set; }
}

/// <summary>
/// Represents a request to change something on the table
/// </summary>
[DebuggerDisplay("TableChangeRequest: {Id}")]
public class TableChangeRequest : TableRequest
{
}

/// <summary>
/// Represents a request to change the readiness of the table
/// </summary>
[DebuggerDisplay("TableReadyRequest: {Id}")]
public class TableReadyRequest : TableRequest
{
}

/// <summary>
/// Represents a request to sit down to a specific seat
/// on a table or a request to change seats on a table
/// </summary>
[DebuggerDisplay("TableSitRequest: {Id} - {SeatNumber}")]
public class TableSitRequest : TableRequest
{
    // *----------------------------------------------------------------
    /// <summary>
    /// Gets or sets the number of the player seat at the table 
    /// </summary>
    /// <value>These values are legal: 1, 2, 3, 4</value>
    // *----------------------------------------------------------------
    public int SeatNumber { get; set; }

    // *----------------------------------------------------------------
    /// <summary>
    /// Gets or sets the unique identifier of the player
    /// that is changing their table seat
    /// </summary>
    // *----------------------------------------------------------------
    public Guid PlayerId { get; set; }

    // *----------------------------------------------------------------
    /// <summary>
    /// Gets or sets the name of the player that is changing
    /// their table seat
    /// </summary>
    // *----------------------------------------------------------------
    public string PlayerName { get; set; } = string.Empty;
}

// *----------------------------------------------------------------
/// <summary>
/// Represents a request from a player at a seat at the table
/// to leave the table permanently 
/// </summary>
// *----------------------------------------------------------------
[DebuggerDisplay("PlayerLeaveRequest: {Id} - P{PlayerNum}")]
public class PlayerLeaveRequest : TableRequest
{
    // *----------------------------------------------------------------
    /// <summary>
    /// Gets or sets the number of the player seat at the table 
    /// </summary>
    /// <value>These values are legal: 1, 2, 3, 4</value>
    // *----------------------------------------------------------------
    public int PlayerNum { get; set; }
}

/// <summary>
/// Represents a request from a player at a seat at the table
/// to return to the table
/// </summary>
[DebuggerDisplay("PlayerRejoinRequest: {Id} - P{PlayerNum}")]
public class PlayerRejoinRequest : TableRequest
{
    /// <summary>
    /// Gets or sets the number of the player seat at the table 
    /// </summary>
    /// <value>These values are legal: 1, 2, 3, 4</value>
    public int PlayerNum { get; set; }    
}
