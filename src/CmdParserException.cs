/*
 * Exception type for command parser errors, built from a message, a wrapped exception, or both.
 */
namespace Peltebex.KShell {
    class CmdParserException : System.Exception {
        public CmdParserException (string m) : base (m) {
        }
        /// <summary>
        /// Takes its message from the wrapped exception and keeps that exception as the inner one.
        /// </summary>
        public CmdParserException (System.Exception e) : base (e.Message,e) {
        }
        public CmdParserException (string m, System.Exception e) : base (m,e) { }
    }
}
