// Example: parses one address with the handler or parser of the given class name and prints the
// result. Usage: dotnet run --project example -- <full class name> <address> [<login> <password>]
using System;
using System.Linq;
using System.Reflection;

using GlobalSettings;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using SupportedSite.YoutubeParsers;
using ValriNo;
using ValriNoSDK;

namespace Example
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Type type = typeof(AbstractSite).Assembly.GetType(args[0], true);
            ConstructorInfo constructor = type.GetConstructors().First();
            object parser = constructor.Invoke(constructor.GetParameters().Select(Argument).ToArray());
            AbstractInfo info;

            if (parser is ISite site)
            {
                if (args.Length > 3)
                {
                    HttpGen.Instance().GlobalInfo.Logins[(uint)site.SiteID] = new LoginInfo { m_login = args[2], m_password = args[3] };
                    Console.WriteLine($"login: {site.Login(args[1])}");
                }
                Console.WriteLine($"code: {site.Parse(args[1], out info)}");
            }
            else
            {
                info = ((ISiteParser)parser).Parse(new AbstractSite.PageData { Url = args[1] });
            }
            Console.WriteLine(JsonConvert.SerializeObject(info, Formatting.Indented, new StringEnumConverter()));
        }

        /// <summary>
        /// The library's own object for a constructor parameter.
        /// </summary>
        private static object Argument(ParameterInfo parameter)
        {
            if (parameter.ParameterType == typeof(IHttpOperations))
            {
                return HTTPOperations.Instance;
            }
            if (parameter.ParameterType == typeof(DownloaderCommon.ICurlHelper))
            {
                return new DownloaderCommon.CurlHelper();
            }
            return parameter.HasDefaultValue ? parameter.DefaultValue : null;
        }
    }
}
