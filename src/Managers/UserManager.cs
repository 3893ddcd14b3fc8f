/*
 * Manages local Windows accounts and the passwords used for them. Each account operation first
 * checks Ambiente.IsWindows and otherwise logs and returns false or nothing; lookups use the local
 * machine PrincipalContext. Two SecureString fields cache the application and database user
 * passwords: GetApplicationUserSecret and GetDBUserSecret prompt through IUserInputService only
 * while their field is null, and CreateUser also fills the application field, so a password given
 * there is later returned without a prompt.
 */
using IXTEREN.Lib.Gmud.Interfaces;
using IXTEREN.Lib.Gmud.Models;
using JD.Util.Helpers;
using JD.Util.Tipos;
using Microsoft.Extensions.Logging;
using System.DirectoryServices.AccountManagement;
using System.Security;
using System.Security.Principal;

namespace IXTEREN.Lib.Gmud.Managers
{
    public class UserManager
    {
        private readonly AppSettings _appSettings;
        /// <summary>
        /// Set by CreateUser or by the first GetApplicationUserSecret call, and kept for the life
        /// of this instance.
        /// </summary>
        private SecureString? usuAppSecret;
        private SecureString? usuDBSecret;

        private readonly IUserInputService _userInputService;
        private readonly ILogger<UserManager> _logger;
        public UserManager(AppSettings appSettings, IUserInputService userInputService, ILogger<UserManager> logger)
        {
            _appSettings = appSettings ?? throw new ArgumentNullException(nameof(appSettings));
            _userInputService = userInputService ?? throw new ArgumentNullException(nameof(userInputService));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public void CreateUser(string username, SecureString password)
        {
            if (!Ambiente.IsWindows())
            {
                _logger.LogError("Criação de usuários é apenas suportada no Windows.");
                return;
            }

            // Stored before the existence check, so the password is cached even when the account
            // already exists and is left unchanged.
            this.usuAppSecret = password;

            using (var context = new PrincipalContext(ContextType.Machine))
            {
                // An existing account is left untouched; both outcomes are reported on the console
                // rather than through the logger.
                if (UserPrincipal.FindByIdentity(context, username) != null)
                {
                    Console.WriteLine($"User '{username}' already exists.");
                    return;
                }

                using var newUser = new UserPrincipal(context);
                // Example: with SiglaCliente "ABC" the display name is "User ABC App IXTEREN".
                newUser.DisplayName = "User " + _appSettings.AmbienteAtual.SiglaCliente + " App IXTEREN";
                newUser.Name = username;
                newUser.PasswordNeverExpires = true;
                newUser.SetPassword(password.ToPlainString());
                // Nothing reaches the local account store until Save.
                newUser.Save();

                Console.WriteLine($"User '{username}' created successfully.");
            }
        }

        public bool IsCurrentUserAdmin()
        {
            if (!Ambiente.IsWindows())
            {
                _logger.LogError("Verificação do usuário hoje apenas é suportada no Windows.");
                return false;
            }

            using (WindowsIdentity id = WindowsIdentity.GetCurrent())
            {
                // Checks the current process token's membership in the built-in Administrators
                // role.
                return new WindowsPrincipal(id).IsInRole(WindowsBuiltInRole.Administrator);
            }
        }

        public bool IsUserAdmin(string userName)
        {
            if (!Ambiente.IsWindows())
            {
                _logger.LogError("Verificação do usuário hoje apenas é suportada no Windows.");
                return false;
            }

            bool isAdmin = false;

            try
            {
                using (PrincipalContext context = new PrincipalContext(ContextType.Machine))
                {
                    using UserPrincipal user = UserPrincipal.FindByIdentity(context, userName);

                    if (user != null)
                    {
                        using var groups = user.GetGroups();

                        foreach (Principal group in groups)
                        {
                            using (group)
                            {
                                // Membership is decided by the well-known Administrators SID
                                // rather than the group name, so localized group names still
                                // match; the loop stops at the first match.
                                if (group.Sid.IsWellKnown(System.Security.Principal.WellKnownSidType.BuiltinAdministratorsSid))
                                {
                                    isAdmin = true;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An unknown user or any failure leaves isAdmin false, with the error only printed
                // to the console.
                Console.WriteLine($"An error occurred: {ex.Message}");
            }

            return isAdmin;
        }

        public bool DoesUserExist(string userName)
        {
            if (!Ambiente.IsWindows())
            {
                _logger.LogError("Verificação do usuário hoje apenas é suportada no Windows.");

                return false;
            }
            try
            {
                using (PrincipalContext context = new PrincipalContext(ContextType.Machine))
                {
                    UserPrincipal user = UserPrincipal.FindByIdentity(context, userName);
                    // Lookup failures are logged and also return false, so false does not
                    // distinguish a missing user from an error.
                    return user != null;
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("An error occurred: " + ex.Message);
                return false;
            }
        }

        internal SecureString GetApplicationUserSecret()
        {
            if (usuAppSecret != null) return usuAppSecret;


            // Prompts once, naming the configured application user; the interface default makes
            // the masked input required.
            string password = _userInputService.GetMaskedInput("Favor informar a senha do usuario " + _appSettings.AmbienteAtual.UsuarioAplicacoes + ": ");

            usuAppSecret = password.ToSecureString();

            return usuAppSecret;
        }

        internal SecureString GetDBUserSecret()
        {
            if (usuDBSecret != null) return usuDBSecret;

            // Same caching as the application secret, but for the configured database user.
            string password = _userInputService.GetMaskedInput("Favor informar a senha do usuario " + _appSettings.AmbienteAtual.UsuarioDB + ": ");

            usuDBSecret = password.ToSecureString();

            return usuDBSecret;
        }
    }
}
