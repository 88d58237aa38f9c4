// Stands in for WCF RIA Services' application services: WebContextBase, AuthenticationService, FormsAuthentication and their operations (System.ServiceModel.DomainServices.Client.ApplicationServices; no registry serves it).
using System.ComponentModel;
using System.Linq;
using System.Security.Principal;
using System.Windows;

namespace System.ServiceModel.DomainServices.Client.ApplicationServices
{
    public class LoginParameters
    {
        public LoginParameters() { }
        public LoginParameters(string userName, string password) : this(userName, password, false, null) { }
        public LoginParameters(string userName, string password, bool isPersistent, string customData)
        {
            UserName = userName; Password = password; IsPersistent = isPersistent; CustomData = customData;
        }
        public string UserName { get; private set; }
        public string Password { get; private set; }
        public bool IsPersistent { get; private set; }
        public string CustomData { get; private set; }
    }

    public class AuthenticationEventArgs : EventArgs
    {
        public AuthenticationEventArgs(IPrincipal user) { User = user; }
        public IPrincipal User { get; private set; }
    }

    public abstract class AuthenticationOperation : OperationBase
    {
        internal AuthenticationOperation(object userState) : base(userState) { }
        public IPrincipal User { get; internal set; }
    }

    public sealed class LoginOperation : AuthenticationOperation
    {
        readonly Action<LoginOperation> callback;
        internal LoginOperation(LoginParameters loginParameters, Action<LoginOperation> callback, object userState) : base(userState)
        {
            LoginParameters = loginParameters; this.callback = callback;
        }
        public LoginParameters LoginParameters { get; private set; }
        public bool LoginSuccess { get; internal set; }
        internal override void InvokeCallback() { if (callback != null) callback(this); }
    }

    public sealed class LogoutOperation : AuthenticationOperation
    {
        readonly Action<LogoutOperation> callback;
        internal LogoutOperation(Action<LogoutOperation> callback, object userState) : base(userState) { this.callback = callback; }
        internal override void InvokeCallback() { if (callback != null) callback(this); }
    }

    public sealed class LoadUserOperation : AuthenticationOperation
    {
        readonly Action<LoadUserOperation> callback;
        internal LoadUserOperation(Action<LoadUserOperation> callback, object userState) : base(userState) { this.callback = callback; }
        internal override void InvokeCallback() { if (callback != null) callback(this); }
    }

    /// <summary>Signs the user in and out and loads the signed-in user; User is an anonymous user until then.</summary>
    public abstract class AuthenticationService : INotifyPropertyChanged
    {
        IPrincipal user;
        bool loggingIn, loggingOut, loadingUser;

        public event EventHandler<AuthenticationEventArgs> LoggedIn;
        public event EventHandler<AuthenticationEventArgs> LoggedOut;
        public event PropertyChangedEventHandler PropertyChanged;

        public IPrincipal User { get { return user ?? (user = CreateDefaultUser()); } }
        public bool IsLoggingIn { get { return loggingIn; } }
        public bool IsLoggingOut { get { return loggingOut; } }
        public bool IsLoadingUser { get { return loadingUser; } }
        /// <summary>
        /// This is always false in this stub, which has no SaveUser. In RIA Services it is true
        /// while a SaveUser operation runs, and IsBusy counts it too.
        /// </summary>
        public bool IsSavingUser { get { return false; } }
        public bool IsBusy { get { return loggingIn || loggingOut || loadingUser; } }

        protected abstract IPrincipal CreateDefaultUser();

        /// <summary>Runs the service's query of that kind ("Login", "Logout", "GetUser") and hands on the user it answered, or the error.</summary>
        internal abstract void Query(string kind, LoginParameters parameters, Action<IPrincipal, Exception> done);

        public LoginOperation Login(string userName, string password) { return Login(new LoginParameters(userName, password)); }
        public LoginOperation Login(LoginParameters parameters) { return Login(parameters, null, null); }

        public LoginOperation Login(LoginParameters parameters, Action<LoginOperation> completeAction, object userState)
        {
            if (IsBusy) throw new InvalidOperationException("The authentication service is busy.");
            var op = new LoginOperation(parameters, completeAction, userState);
            Set(ref loggingIn, true, "IsLoggingIn");
            Query("Login", parameters, (u, error) =>
            {
                Set(ref loggingIn, false, "IsLoggingIn");
                if (error == null && u != null && u.Identity.IsAuthenticated)
                {
                    op.LoginSuccess = true;
                    op.User = u;
                    SetUser(u);
                    Raise(LoggedIn, u);
                }
                op.Finish(error);
            });
            return op;
        }

        public LogoutOperation Logout(bool throwOnError) { return Logout(throwOnError ? null : (Action<LogoutOperation>)(o => { if (o.HasError) o.MarkErrorAsHandled(); }), null); }

        public LogoutOperation Logout(Action<LogoutOperation> completeAction, object userState)
        {
            if (IsBusy) throw new InvalidOperationException("The authentication service is busy.");
            var op = new LogoutOperation(completeAction, userState);
            Set(ref loggingOut, true, "IsLoggingOut");
            Query("Logout", null, (u, error) =>
            {
                Set(ref loggingOut, false, "IsLoggingOut");
                if (error == null)
                {
                    op.User = u ?? CreateDefaultUser();
                    SetUser(op.User);
                    Raise(LoggedOut, op.User);
                }
                op.Finish(error);
            });
            return op;
        }

        public LoadUserOperation LoadUser() { return LoadUser(null, null); }

        public LoadUserOperation LoadUser(Action<LoadUserOperation> completeAction, object userState)
        {
            if (IsBusy) throw new InvalidOperationException("The authentication service is busy.");
            var op = new LoadUserOperation(completeAction, userState);
            Set(ref loadingUser, true, "IsLoadingUser");
            Query("GetUser", null, (u, error) =>
            {
                Set(ref loadingUser, false, "IsLoadingUser");
                if (error == null)
                {
                    op.User = u ?? CreateDefaultUser();
                    SetUser(op.User);
                    if (op.User.Identity.IsAuthenticated) Raise(LoggedIn, op.User);
                }
                op.Finish(error);
            });
            return op;
        }

        void SetUser(IPrincipal u)
        {
            user = u;
            RaisePropertyChanged("User");
        }

        void Set(ref bool field, bool value, string name)
        {
            field = value;
            RaisePropertyChanged(name);
            RaisePropertyChanged("IsBusy");
        }

        void Raise(EventHandler<AuthenticationEventArgs> h, IPrincipal u)
        {
            if (h != null) h(this, new AuthenticationEventArgs(u));
        }

        protected void RaisePropertyChanged(string propertyName)
        {
            var h = PropertyChanged;
            if (h != null) h(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>Authentication through the application's AuthenticationDomainContextBase (its GetUser, Login and Logout queries).</summary>
    public abstract class WebAuthenticationService : AuthenticationService
    {
        AuthenticationDomainContextBase context;

        /// <summary>The context; when not set, the application's one class that derives from AuthenticationDomainContextBase.</summary>
        public AuthenticationDomainContextBase DomainContext
        {
            get
            {
                if (context == null)
                {
                    var type = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => { try { return a.GetTypes(); } catch { return new Type[0]; } })
                        .FirstOrDefault(t => !t.IsAbstract && typeof(AuthenticationDomainContextBase).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null);
                    if (type == null) throw new InvalidOperationException("No AuthenticationDomainContextBase class was found.");
                    context = (AuthenticationDomainContextBase)Activator.CreateInstance(type);
                }
                return context;
            }
            set { context = value; }
        }

        protected override IPrincipal CreateDefaultUser()
        {
            var userType = DomainContext.GetType().GetMethod("GetUserQuery", Type.EmptyTypes).ReturnType.GetGenericArguments()[0];
            return (IPrincipal)Activator.CreateInstance(userType);
        }

        /// <summary>
        /// Here sign-in, sign-out and user loading all go through this one internal method, so a
        /// service class outside this assembly cannot supply its own. In RIA Services a derived
        /// class overrides the protected abstract BeginLogin and EndLogin and the matching Logout,
        /// LoadUser and SaveUser methods.
        /// </summary>
        internal override void Query(string kind, LoginParameters p, Action<IPrincipal, Exception> done)
        {
            var ctx = DomainContext;
            var query = (EntityQuery)(kind == "Login"
                ? ctx.GetType().GetMethod("LoginQuery", new[] { typeof(string), typeof(string), typeof(bool), typeof(string) }).Invoke(ctx, new object[] { p.UserName, p.Password, p.IsPersistent, p.CustomData })
                : ctx.GetType().GetMethod(kind + "Query", Type.EmptyTypes).Invoke(ctx, null));
            ctx.Load(query, LoadBehavior.RefreshCurrent, lo =>
            {
                if (lo.HasError) lo.MarkErrorAsHandled();
                done(lo.HasError ? null : lo.Entities.OfType<IPrincipal>().FirstOrDefault(), lo.Error);
            }, null);
        }
    }

    public class FormsAuthentication : WebAuthenticationService { }

    public class WindowsAuthentication : WebAuthenticationService { }

    public abstract class AuthenticationDomainContextBase : DomainContext
    {
        protected AuthenticationDomainContextBase(DomainClient domainClient) : base(domainClient) { }
    }

    /// <summary>The application's context for the web services: its authentication service and the signed-in user.</summary>
    public abstract class WebContextBase : INotifyPropertyChanged, IApplicationService
    {
        static WebContextBase current;
        AuthenticationService authentication;

        protected WebContextBase() { current = this; }

        public event PropertyChangedEventHandler PropertyChanged;

        public static WebContextBase Current
        {
            get
            {
                if (current == null) throw new InvalidOperationException("The WebContext has not been created; the application adds it to ApplicationLifetimeObjects.");
                return current;
            }
        }

        public AuthenticationService Authentication
        {
            get { return authentication ?? (Authentication = new FormsAuthentication()); }
            set
            {
                if (authentication != null) authentication.PropertyChanged -= AuthenticationChanged;
                authentication = value;
                if (value != null) value.PropertyChanged += AuthenticationChanged;
                RaisePropertyChanged("Authentication");
                RaisePropertyChanged("User");
            }
        }

        public IPrincipal User { get { return Authentication.User; } }

        void AuthenticationChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "User") RaisePropertyChanged("User");
        }

        protected void RaisePropertyChanged(string propertyName)
        {
            var h = PropertyChanged;
            if (h != null) h(this, new PropertyChangedEventArgs(propertyName));
        }

        void IApplicationService.StartService(ApplicationServiceContext context) { current = this; }
        void IApplicationService.StopService() { }
    }
}
