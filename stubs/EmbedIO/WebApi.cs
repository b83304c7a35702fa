// Stands in for EmbedIO 3.x Web API: WebApiModule, WebApiController, [QueryField] and WithController,
// dispatching by [Route] with parameter binding and JSON replies (Newtonsoft.Json, names as declared).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using EmbedIO.Routing;

namespace EmbedIO.WebApi
{
    /// <summary>Base of controllers; the module sets HttpContext before each handler runs.</summary>
    public abstract class WebApiController
    {
        /// <summary>
        /// Controllers in this stub get only the context, request, response and token, while
        /// EmbedIO's WebApiController also offers members such as Route, User and Session.
        /// </summary>
        public IHttpContext HttpContext { get; internal set; }
        public IHttpRequest Request => HttpContext?.Request;
        public IHttpResponse Response => HttpContext?.Response;
        public CancellationToken CancellationToken => HttpContext?.CancellationToken ?? default;
    }

    /// <summary>Binds a parameter to a query-string field (by the parameter's name unless one is given).</summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class QueryFieldAttribute : Attribute
    {
        public QueryFieldAttribute() { }
        public QueryFieldAttribute(string fieldName) { FieldName = fieldName; }
        public string FieldName { get; }
        public bool BadRequestIfMissing { get; set; }
    }

    public class WebApiModule : WebModuleBase
    {
        private sealed class Handler
        {
            public Regex Route;
            public HttpVerbs Verb;
            public MethodInfo Method;
            public Func<WebApiController> Factory;
        }

        private readonly List<Handler> _handlers = new List<Handler>();

        public WebApiModule(string baseRoute) : base(baseRoute) { }

        public void RegisterController<TController>() where TController : WebApiController, new()
            => RegisterController(typeof(TController), () => new TController());

        public void RegisterController<TController>(Func<TController> factory) where TController : WebApiController
            => RegisterController(typeof(TController), factory);

        public void RegisterController(Type controllerType, Func<WebApiController> factory)
        {
            var methods = controllerType.GetMethods(BindingFlags.Public | BindingFlags.Instance);
            foreach (var method in methods)
                foreach (var route in method.GetCustomAttributes<RouteAttribute>())
                    _handlers.Add(new Handler { Route = RouteMatcher.Compile(route.Route), Verb = route.Verb, Method = method, Factory = factory });
        }

        protected override async Task OnRequestAsync(IHttpContext context)
        {
            foreach (var handler in _handlers)
            {
                if (handler.Verb != HttpVerbs.Any && handler.Verb != context.Request.HttpVerb) continue;
                var match = handler.Route.Match(context.RequestedPath);
                if (!match.Success) continue;
                await InvokeAsync(handler, match, context).ConfigureAwait(false);
                return;
            }
        }

        private static async Task InvokeAsync(Handler handler, Match match, IHttpContext context)
        {
            var method = handler.Method;
            var parameters = method.GetParameters();
            var args = new object[parameters.Length];
            for (var i = 0; i < parameters.Length; i++)
                args[i] = Bind(parameters[i], match, context);

            var controller = handler.Factory();
            controller.HttpContext = context;

            object result;
            try
            {
                result = method.Invoke(controller, args);
                if (result is Task task)
                {
                    await task.ConfigureAwait(false);
                    var returnType = method.ReturnType;
                    result = returnType.IsGenericType && returnType.GetGenericTypeDefinition() == typeof(Task<>)
                        ? returnType.GetProperty(nameof(Task<object>.Result)).GetValue(task)
                        : null;
                }
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }

            if (context.IsHandled) return;
            if (method.ReturnType == typeof(void) || method.ReturnType == typeof(Task))
            {
                context.Response.StatusCode = 204;
                context.SetHandled();
                return;
            }
            await context.SendDataAsync(result).ConfigureAwait(false);
        }

        private static object Bind(ParameterInfo parameter, Match match, IHttpContext context)
        {
            string text = null;
            var queryField = parameter.GetCustomAttribute<QueryFieldAttribute>();
            if (queryField != null)
            {
                text = context.Request.QueryString[queryField.FieldName ?? parameter.Name];
                if (text == null && queryField.BadRequestIfMissing)
                    throw HttpException.BadRequest($"Missing query field {queryField.FieldName ?? parameter.Name}.");
            }
            else
            {
                var group = match.Groups[parameter.Name];
                if (group.Success) text = group.Value;
            }

            if (text == null)
                return parameter.HasDefaultValue ? parameter.DefaultValue : DefaultOf(parameter.ParameterType);
            try
            {
                return Convert(text, parameter.ParameterType);
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException || e is ArgumentException)
            {
                throw HttpException.BadRequest($"Cannot convert '{text}' to {parameter.ParameterType.Name} for {parameter.Name}.");
            }
        }

        private static object Convert(string text, Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type == typeof(string)) return text;
            if (type.IsEnum) return Enum.Parse(type, text, true);
            if (type == typeof(Guid)) return Guid.Parse(text);
            return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        private static object DefaultOf(Type type) => type.IsValueType ? Activator.CreateInstance(type) : null;
    }

    public static class WebApiModuleExtensions
    {
        /// <summary>A new controller for each request.</summary>
        public static WebApiModule WithController<TController>(this WebApiModule module) where TController : WebApiController, new()
        {
            module.RegisterController<TController>();
            return module;
        }

        /// <summary>The factory makes the controller for each request; returning one instance shares it.</summary>
        public static WebApiModule WithController<TController>(this WebApiModule module, Func<TController> factory) where TController : WebApiController
        {
            module.RegisterController(factory);
            return module;
        }
    }
}
