/*
 * Defines the shared contracts of the hub communication layer, with no executable code. It holds
 * message type codes for frames between hubs, server and clients, state enums for the app session,
 * a hub connection and a hub connector, and the interfaces that link hubs, connections,
 * connectors, managers, parsers, timers and the state machine. Factories build managers from an
 * endpoint and a client key. An IHubConnection sends raw bytes and raises MessageReceived and
 * Disconnected, and an IHubResponseParser turns one text message into a HubResponse.
 */
using System;


/* Common */
namespace Common {
/// <summary>
/// Codes 1 to 11 are distinct message kinds; the later members reuse existing values rather than
/// adding new numbers.
/// </summary>
public enum MessageType {
HubRegisteresOnServer = 1,
ServerRepliesToRegisteringHub = 2,
KeepAliveFromHub = 3,
KeepAliveFromServer = 4,
ClientConnect = 5,
HubNotFound = 6,
ConnectionRelayedToHub = 7,
ConnectionAcceptedFromHub = 8,
MessageFromHubToClient = 9,
MessageFromClientToHub = 10,
HubLocatedOnOtherNode = 11,
/// <summary>
/// Thresholds Gdn compares with: from a client's connection on, a frame carries the client id;
/// from the relayed messages on, also the length and the payload.
/// </summary>
Confirmation = ClientConnect,
/// <summary>
/// GetAll is a second name for 9, so a switch cannot list both it and MessageFromHubToClient, and
/// Enum.ToString on 9 may return either name.
/// </summary>
GetAll = MessageFromHubToClient,
/// <summary>
/// Error stands apart at 99, outside the run from 1 to 11.
/// </summary>
Error = 99,
}
}

/* Communication */
namespace Communication {
using Common;
using Communication.Events;
using System.Net;
using System.Threading.Tasks;
using EndPoint = Common.EndPoint;

/// <summary>
/// Every member has an explicit value, so inserting a member does not renumber the others.
/// </summary>
public enum AppCoreState {
SessionStopped = 0,
SessionStarting = 1,
SessionStarted = 2,
SessionRestartingInitially = 3,
SessionRestarting = 4,
SessionRestartingAfterTimeout = 5,
SessionPausedConnected = 6,
SessionPausedDisconnected = 7,
SessionResuming = 8,
}
public enum HubConnectionState {
Initial = 0,
Connected = 1,
Disconnected = 2,
}
/// <summary>
/// The numbering differs from HubConnectionState, where Connected is 1 and not 3, so values of the
/// two enums must not be cast into each other.
/// </summary>
public enum HubConnectorState {
Initial = 0,
Disconnected = 1,
Connecting = 2,
Connected = 3,
ConnectFailed = 4,
}
public interface IHub: BusinessLogic.IRemoteHub {
/// <summary>
/// The property is set-only: the hub is handed its connection from outside and has no getter for
/// it.
/// </summary>
IHubConnection Connection { set; }
event System.EventHandler<QueueTimedOutEventArgs> QueueTimedOut;
event System.EventHandler<HubSessionInitFinishedEventArgs> OnSessionInitFinished;
bool IsConnected { get; }
bool IsMessageQueueEmpty { get; }
bool IsOnlyOverridesInMessageQueue { get; }
bool CleanObsoleteMessagesFromQueue();
void Start();
void Stop();
bool IsSessionProbablyValid { get; }
bool IsNetworkActivity { get; }
event System.EventHandler OnNetworkActivityStarted;
event System.EventHandler OnNetworkActivityStopped;
}
public interface IHubConnection {
void SendMessage(byte[] message);
event System.EventHandler<MessageReceiveEventArgs> MessageReceived;
event System.EventHandler<DisconnectEventArgs> Disconnected;
EndPoint EndPoint { get; }

void Disconnect();
}
public interface IHubConnectionManager {
event System.EventHandler<DisconnectEventArgs> Disconnected;
void Start();
void Pause();
void Resume();
void Stop();
}
public interface IHubConnectionManagerFactory {
IHubConnectionManager Create(IHub hub, EndPoint endPoint, byte[] clientKey);
}
public interface IHubConnector {
/// <summary>
/// Besides the returned Task, the outcome is reported through ConnectFinished, whose args carry
/// LastException.
/// </summary>
Task Connect(bool discover, bool internet);
event System.EventHandler<ConnectFinishedEventArgs> ConnectFinished;
IHubConnection Connection { get; }
}
public interface IHubFactory {
IHub Create();
}
public interface IHubManager {
void Start();
void Pause();
void Resume();
void Stop();
event System.EventHandler<HubManagerSessionStartingEventArgs> SessionStarting;
event System.EventHandler<HubManagerSessionStartedEventArgs> SessionStarted;
event System.EventHandler<HubManagerSessionRestartingEventArgs> SessionRestarting;
}
public interface IHubManagerFactory {
IHubManager Create(EndPoint ep, byte[] clientKey);
}
public interface IHubResponseParser {
BusinessLogic.HubResponse Parse(string message);
}
public interface ILoader {
void StartMain();
void StartWizard();
EndPoint GetEndPoint();
void SetEndPoint(EndPoint endPoint);
byte[] GetClientKey();
void ShowConnectionErrorDialog(int errorCode);
}
public interface IMessageHandlerHelper {
Internet.IMessageHandling Init(EndPoint endPoint, System.Guid clientId, byte[] clientKey);
}
public interface IScheduler {
/// <summary>
/// Takes a Schedulable, which is a parameterless void delegate, so any state an action needs must
/// be captured in a closure.
/// </summary>
void Schedule(Schedulable action);
}
public interface IStateMachine {
void SetState(AbstractState newState);
void StartHubManager(EndPoint endPoint, byte[] clientKey);
void PauseHubManager();
void ResumeHubManager();
void StopHubManager();
void ClearProperties();
void EnableSessionTimer();
void DisableSessionTimer();
void RaiseSessionTimeOutEvent(System.Exception lastException);
void RaiseSessionInitialStartFailedEvent(System.Exception lastException);
void RaiseSessionStartingEvent(EndPoint newEndPoint, IHub hub, BusinessLogicObjects blObjects);
void RaiseSessionStartedEvent(EndPoint endPoint);
void DisableSessionStartTimer();
void EnableSessionStartTimer();
}
public interface ITimer {
bool Enabled { set; }
event System.EventHandler<System.EventArgs> Elapsed;
}
public enum IndicatorState {
Visible = 0,
VisibleLongEnough = 1,
HideWhenVisibleLongEnough = 2,
Hidden = 3,
}
public delegate void NetworkActivityIndicatorDisable();
public delegate void NetworkActivityIndicatorEnable();
public enum NotificationTypeEnum {
None = 0,
OverrideNotSaved = 1,
ChangesNotSaved = 2,
SevereError = 3,
}
public delegate void Schedulable();
}
