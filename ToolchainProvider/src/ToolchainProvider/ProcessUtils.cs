/*
 * Runs a program without a window in a given working directory and returns its standard output, or
 * an empty string if it fails before reading completes.
 */
namespace ToolchainProvider
{
	using System.Diagnostics;

    class ProcessUtils
    {
		public static string ExecuteCommand(string command, string parameters, string workdir)
		{
			string output = "";
			try
			{
				ProcessStartInfo info = new ProcessStartInfo();
				info.FileName = command;
				info.Arguments = parameters;
				info.UseShellExecute = false;
				info.RedirectStandardOutput = true;
				info.CreateNoWindow = true; // настройки процесса
				info.WorkingDirectory = workdir;

				Process proc = new Process();
				proc.StartInfo = info; // связываем процесс с настройками

				proc.Start(); // запуск!!!

				// Output is read to the end before WaitForExit so that a full output pipe cannot
				// block the child process.
				output = proc.StandardOutput.ReadToEnd(); // стандартный вывод в консоль
				proc.WaitForExit();
			}
			catch (System.Exception ex)
			{
				System.Windows.Forms.MessageBox.Show(ex.Message, "Error");
			}

			return output;
		}
	}
}
