/*
 * Success flag plus a message that defaults to an empty string.
 */
namespace Elbevo.Services.Models
{
    public class LeaveResultDto
    {
        public bool Success { get; set; }
        public string Message { get; set; } = string.Empty;
    }
}
