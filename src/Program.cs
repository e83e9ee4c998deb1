/*
 * Entry point that configures Serilog, then builds, initializes and runs the ABP application
 * around the message service module. It returns exit code 0 on normal shutdown and 1 on an
 * unexpected exception.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Serilog;
using IxvoLio.Shared.Hosting.AspNetCore;
using Volo.Abp.AspNetCore.Serilog;

namespace IxvoLio.MessageService;

public class Program
{
    public static async Task<int> Main(string[] args)
    {
        var assemblyName = typeof(Program).Assembly.GetName().Name!;
        // 使用共享组件配置日志
        SerilogConfigurationHelper.Configure(assemblyName);
        // Logging is configured before the try, so failures during building or initialization are
        // still logged.
        try
        {
            Log.Information($"Starting {assemblyName}.");
            var app = await ApplicationBuilderHelper
                .BuildApplicationAsync<MessageServiceHttpApiHostModule>(args).ConfigureAwait(false);
            await app.InitializeApplicationAsync().ConfigureAwait(false);
            await app.RunAsync().ConfigureAwait(false);
            return 0;
        } catch (Exception ex)
        {
            // Matched by type name only, this exception is rethrown rather than logged as fatal
            // and turned into exit code 1.
            if (ex.GetType().Name.Equals("StopTheHostException", StringComparison.Ordinal)) { throw; }
            Log.Fatal(ex, $"{assemblyName} terminated unexpectedly!");
            return 1;
        } finally
        {
            // Flushes buffered log events on every exit path, including the rethrow.
            Log.CloseAndFlush();
        }
    }
}
