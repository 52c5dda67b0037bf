/*
 * Lists the callback message kinds; NULL is the first, zero-valued, default member.
 */
namespace Domain;

public enum EnumCallbackMessage
{
    NULL ,
    NEWTURN ,
    DEALROUND ,
    UPDATEPLAYERS ,
    TAKESEAT ,
    PLAYER_CLICK ,
    CHAT ,
    SENDINT ,
    LOBBYCHANGED ,
    PLAYER_LEFT ,
    GAMELAUNCH ,
    GAMEREADY ,
    VOTEROUND ,
    PLAYER_REJOIN ,
    TABLECHANGED
}
