/*
 * Turns compiler output lines into build log messages. The interface methods recognize no line and
 * return an empty message. ParseLineOld does the parsing: it finds an error or warning marker,
 * with errors checked first, and hands the text after the marker to ParseText, which fills the
 * file, line and message fields.
 */
namespace Toolchain.Provider.CLanguage {
    using System;
    using Atmel.Studio.Extensibility.Toolchain;

    public class CLanguageBuildOutputParser : IBuildOutputLogParser {
        const string ErrorMarker = "Error: ";
        const string WarningMarker = "Warning: ";
        const int ErrorLength = 7;
        const int WarningLength = 9;

        public CLanguageBuildOutputParser() {
        }

        public bool IsLineRecognized(string text) {
            return false;
        }

        private bool ParseText(int i, string text, ref BuildOutputLogMessage OutputMessage) {
            int index = text.LastIndexOf('(');
            if (index < 0) {
                return false;
            }
            int closeIndex = text.LastIndexOf(')');
            if (closeIndex < 0) {
                return false;
            }
            index++;
            int result = 0;
            if (!int.TryParse(text.Substring(index, closeIndex - index), out result)){
                return false;
            }
            OutputMessage.LineNumber = result;
            OutputMessage.ColumnNumber = 1;
            OutputMessage.FilePath = text.Substring(i, (index - i) - 1);
            index = text.IndexOf(": ", closeIndex);
            if (index < 0) {
                return false;
            }
            index += 2;
            OutputMessage.LogMessageText = text.Substring(index, text.Length - index);
            return true;
        }

        public BuildOutputLogMessage ParseLine(string text) {
            return new BuildOutputLogMessage();
        }

        public BuildOutputLogMessage ParseLineOld(string text) {
            int i;

            BuildOutputLogMessage OutputMessage = new BuildOutputLogMessage();

            i = text.IndexOf(ErrorMarker);
            if(i >= 0) {
                OutputMessage.IsError = ParseText(i + ErrorLength, text, ref OutputMessage);
                return OutputMessage;
            }

            i = text.IndexOf(WarningMarker);
            if(i >= 0) {
                OutputMessage.IsWarning = ParseText(i + WarningLength, text, ref OutputMessage);
                return OutputMessage;
            }

            return OutputMessage;
        }
    }
}
