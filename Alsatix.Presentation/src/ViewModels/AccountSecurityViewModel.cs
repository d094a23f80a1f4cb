/*
 * Loads a security view for the signed-in player and server, and runs save, device-naming and
 * session-revoke requests through a client built for each operation. EnterAsync subscribes to
 * session changes, and Leave unsubscribes and cancels. A switch to another player or server, or an
 * expired login, restarts the lifetime and reloads. Each async step captures _epoch and drops its
 * result once Valid fails, so late responses cannot overwrite state for a newer identity.
 */
using System.Net.Http;
using Alsatix.Client;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation.Services;
namespace Alsatix.Presentation.ViewModels;
public sealed class AccountSecurityViewModel : ObservableViewModel {
 /// <summary>
 /// _epoch rises on Leave and on each identity change; _actor and _server hold the identity the
 /// current view was loaded for.
 /// </summary>
 private readonly IOnlineServices _services; private readonly Action<Action> _dispatch; private readonly Func<Uri,Func<Task<string>>,AccountSecurityClient> _factory; private CancellationTokenSource? _life; private Guid? _actor; private Uri? _server; private long _epoch; private bool _busy;
 /// <summary>
 /// False when the signed-in player differs from the adopted _actor, for example after an account
 /// switch that OnSession has not yet handled through _dispatch.
 /// </summary>
 public AccountSecurityView? View{get;private set;} public string Status{get;private set;}=L.Security_Loading; public bool CanAct=>_life is not null&&!_busy&&View is not null&&_services.Player?.PlayerId==_actor&&!_services.LoginExpired; public bool IsBusy=>_busy;
 public AccountSecurityViewModel(IOnlineServices services,Action<Action>? dispatch=null,Func<Uri,Func<Task<string>>,AccountSecurityClient>? factory=null){_services=services;_dispatch=dispatch??(a=>a());_factory=factory??((u,t)=>new AccountSecurityClient(u,t));}
 /// <summary>
 /// Leave runs first so that repeated entry does not subscribe OnSession twice; the early return
 /// covers a Leave or session change during InitializeAsync.
 /// </summary>
 public async Task EnterAsync(){Leave();_life=new();View=null;Status=L.Security_Loading;Raise();_services.Changed+=OnSession;long epoch=_epoch;try{await _services.InitializeAsync();if(_life is null||epoch!=_epoch)return;Adopt();await RefreshAsync();}catch(Exception){if(_life is not null&&epoch==_epoch){Status=L.Security_LoadAccountFailed;Raise();}}}
 public void Leave(){_epoch++;_services.Changed-=OnSession;_life?.Cancel();_life?.Dispose();_life=null;_busy=false;}
 private bool Valid(long epoch)=>_life is not null&&epoch==_epoch&&_actor==_services.Player?.PlayerId&&_server==_services.Server&&!_services.LoginExpired;
 private void Adopt(){_actor=_services.Player?.PlayerId;_server=_services.Server;View=null;Status=L.Security_Loading;Raise();}
 private void OnSession()=>_dispatch(()=>{if(_life is not null&&(_actor!=_services.Player?.PlayerId||_server!=_services.Server||_services.LoginExpired)){_epoch++;_life.Cancel();_life.Dispose();_life=new();_busy=false;Adopt();_=RefreshAsync();}});
 /// <summary>
 /// The token callback yields null once the adopted actor, the current player or the server stop
 /// matching, so a client built for an old identity gets no new token.
 /// </summary>
 private AccountSecurityClient Client(Guid actor,Uri server)=>_factory(server,async()=>_actor==actor&&_services.Player?.PlayerId==actor&&_services.Server==server?await _services.AccessTokenAsync():null);
 public Task RefreshAsync()=>Run(null);
 public Task SaveAsync(bool show,bool invites,bool? seatInvites=null){var view=View; return view is null||!CanAct?Task.CompletedTask:Run(c=>c.SaveAsync(new(view.Privacy.Version,show,invites,seatInvites),_life!.Token));}
 public Task NameDeviceAsync(string name)=>!CanAct?Task.CompletedTask:Run(c=>c.NameDeviceAsync(name,_life!.Token));
 public Task RevokeAsync(Guid id)=>!CanAct||View is null||!View.Sessions.Any(s=>s.Id==id&&!s.Current)?Task.CompletedTask:Run(c=>c.RevokeAsync(id,_life!.Token));
 /// <summary>
 /// Only a still-valid run clears _busy; for a stale run, Leave or OnSession has already reset it
 /// for the newer lifetime.
 /// </summary>
 private async Task Run(Func<AccountSecurityClient,Task>? action){if(_life is null||_busy)return;if(_actor is not{} actor||_server is not{} server||_services.LoginExpired){View=null;Status=L.Security_SignInRequired;Raise();return;}long epoch=_epoch;CancellationToken token=_life.Token;_busy=true;Status=L.Security_Loading;Raise();try{using AccountSecurityClient client=Client(actor,server);if(action is not null)await action(client);if(!Valid(epoch))return;var next=await client.ReadAsync(token);if(!Valid(epoch))return;View=next;Status=action is null?string.Empty:L.Security_Saved;}catch(OperationCanceledException)when(!Valid(epoch)){}catch(Exception exception){if(Valid(epoch))Status=exception is HttpRequestException or InvalidOperationException?exception.Message:L.Security_LoadFailed;}finally{if(Valid(epoch)){_busy=false;Raise();}}}
 private void Raise(){Raise(nameof(View));Raise(nameof(Status));Raise(nameof(CanAct));Raise(nameof(IsBusy));}}
