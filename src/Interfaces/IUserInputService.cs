/*
 * Input prompts used by the managers; UserManager reads passwords through GetMaskedInput with its
 * defaults.
 */
namespace IXTEREN.Lib.Gmud.Interfaces
{
    public interface IUserInputService
    {
        string GetInput(string prompt);
        string GetValidPath(string prompt);
        string GetRequiredInput(string prompt);
        string GetMaskedInput(string prompt, bool required = true, char mask = '*');
    }
}
