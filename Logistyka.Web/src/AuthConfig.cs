/*
 * Provides an authentication registration entry point whose body performs no work.
 */
namespace Logistyka.Web {
    public static class AuthConfig {
        public static void RegisterAuth() {
        }
    }
}
