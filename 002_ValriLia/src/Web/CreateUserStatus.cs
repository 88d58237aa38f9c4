/*
 * Outcomes of a user-creation attempt; Success is 0, so an unassigned value reads as Success.
 */
namespace ValriLia.Web {

    public enum CreateUserStatus {
        Success,
        InvalidUserName,
        InvalidPassword,
        InvalidQuestion,
        InvalidAnswer,
        InvalidEmail,
        DuplicateUserName,
        DuplicateEmail,
        Failure
    }
}
