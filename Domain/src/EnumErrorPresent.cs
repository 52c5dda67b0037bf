/*
 * Int-backed error codes, where NULL (0) is the default value.
 */
namespace Domain;

public enum EnumErrorPresent : int {
    NULL,
    USERDUPLICATE,
    ERROR
}
