/*
 * Configures the ASP.NET Core app that RESTListener hosts. It registers controllers from this
 * assembly under a global exception filter, with camel-case JSON that omits nulls, and maps them
 * as routed endpoints.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

using Codice.Client.Api.Attributes;

namespace Codice.Client.Api
{
    public class WebApiStartup
    {
        public void ConfigureServices(IServiceCollection services)
        {
            services.AddControllers(options =>
                {
                    options.Filters.Add(new HandleApiExceptionAttribute());
                })
                .AddApplicationPart(typeof(WebApiStartup).Assembly)
                .AddNewtonsoftJson(options => {
                    options.SerializerSettings.ContractResolver = new CamelCasePropertyNamesContractResolver();
                    // Null properties are left out of responses rather than written as null, so an
                    // unset TotalSize is absent from the JSON.
                    options.SerializerSettings.NullValueHandling = NullValueHandling.Ignore;
            });

            BaseCommandsAPI baseCommandsApi = BaseCommandsAPI.Get();

            // Registration is skipped when BaseCommandsAPI.Get returns null.
            if (baseCommandsApi != null) {
                services.AddSingleton<IBaseCommandsApi>(baseCommandsApi);
            }
        }

        public void Configure(IApplicationBuilder app)
        {
            app.UseRouting();
            app.UseEndpoints(endpoints => {
                endpoints.MapControllers();
            });
        }
    }
}
