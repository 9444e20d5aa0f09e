/*
 * Registers a typed SignalR client. The client type's readable name becomes the options name, and
 * the caller's hub connection setup is stored under that name. A singleton factory is then added
 * that builds the connection and creates the client from it.
 */
using System;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace VelviNex.BuildTool.Client.Tray.Services.SignalR;

/// <summary>
/// Extension methods.
/// </summary>
public static class ServiceCollectionExtensions
{
    public static ISignalRClientBuilder AddSignalRClient<TClient>(this IServiceCollection services, Action<IHubConnectionBuilder> configureClient)
        where TClient : class
    {
        return services.AddSignalRClient<TClient, TClient>(configureClient);
    }

    public static ISignalRClientBuilder AddSignalRClient<TClient, TImplementation>(this IServiceCollection services, Action<IHubConnectionBuilder> configureClient)
        where TClient : class
        where TImplementation : class, TClient
    {
        if (services == null)
        {
            throw new ArgumentNullException(nameof(services));
        }

        if (configureClient == null)
        {
            throw new ArgumentNullException(nameof(configureClient));
        }

        // The typed client factory resolves IOptionsMonitor from the container, which AddOptions
        // provides.
        services.AddLogging();
        services.AddOptions();

        string name = GetDisplayName(typeof(TClient));
        var builder = new DefaultSignalRClientBuilder(services, name);
        builder.ConfigureSignalRClient(configureClient);
        builder.AddTypedClient<TClient, TImplementation>();
        return builder;
    }

    /// <summary>
    /// Builds a C#-like name from a reflection name. For example, typeof(Dictionary&lt;string,
    /// int&gt;).Name is Dictionary`2, and the arity suffix is replaced by the recursively formatted
    /// arguments, giving Dictionary&lt;String, Int32&gt;.
    /// </summary>
    private static string GetDisplayName(this Type type, bool full = false)
    {
        if (type == null)
        {
            throw new ArgumentNullException(nameof(type));
        }

        if (type.IsGenericParameter)
        {
            return type.Name;
        }

        string name = full ? type.FullName! : type.Name;

        if (type.IsGenericType || type.IsArray)
        {
            var genericArguments = type.GetGenericArguments();

            // With full set, the FullName of a constructed generic embeds assembly-qualified
            // arguments in double brackets, such as List`1[[System.Int32, ...]]. The span from the
            // first [[ to the last ]] is cut so only the arity suffix remains for the regex.
            int startIndex = name.IndexOf("[[", StringComparison.Ordinal);
            int lastIndex = name.LastIndexOf("]]", StringComparison.Ordinal);
            if (startIndex > 0 && lastIndex > startIndex)
            {
                name = name.Remove(startIndex, lastIndex - startIndex + 2);
            }

            name = Regex.Replace(name, @"`[0-9]+", m =>
            {
                int argumentCount = int.Parse(m.Value.Substring(1));
                var sb = new System.Text.StringBuilder();
                sb.Append('<');
                for (int i = 0; i < argumentCount; i++)
                {
                    if (i > 0)
                    {
                        sb.Append(", ");
                    }

                    sb.Append(GetDisplayName(genericArguments[i], full));
                }

                sb.Append('>');
                return sb.ToString();
            });
        }

        return name;
    }
}
