/*
 * Success flag plus a message, and Message stays null unless set.
 */
namespace Elbevo.Services.Models
{
    public class JoinResultDto
    {
        public bool Success { get; set; }
        public string Message { get; set; }
    }
}
