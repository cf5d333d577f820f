/// <summary>
/// Stages of user reporting: idle, creating a report, showing the form, and submitting it.
/// </summary>
public enum UserReportingState
{
    Idle,
    CreatingUserReport,
    ShowingForm,
    SubmittingForm
}
