/*
 * Handles two management requests: reading or changing a user group, and reading or saving the
 * server-wide properties. Both methods share a prologue: debug funnel, session timeout reset, a
 * response prefilled from the request, a license check and a fresh load of the caller's user
 * record; they then branch on Request.Action. Permission checks run before anything is written,
 * and each refusal returns at once with ResponseResult false and an error text. Saving properties
 * touches the data manager, a holidays file, the local management settings and the execution
 * server, then adjusts session timers and rebinds execution endpoints on a background task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.ServiceModel.Security;
using System.Security.AccessControl;
using System.Threading.Tasks;
using System.Data.Common;

using BelveNex.Communications.Server;
using BelveNex.Constructs.v11;
using BelveNex.Messages.WCF;
using BelveNex.Utilities.v11;
using BelveNex.BPAServer.DataManager.v11;
using BelveNex.BPAServer.Migration.v11;


namespace BelveNex.BPAServer.Management
{
	public partial class ManagementServer : ServerBase, IBPAManagementServer, IServiceImplementor, IManagementServer, IImportHelper, IExportHelper
	{
		#region Public Methods

		#region IServiceImplementor Methods
		/// <summary>
		/// AddRecord only reloads the stored group and its path, while Create, Delete and Modify
		/// check the caller's item permissions first. Any other action value skips the switch and
		/// returns the defaulted response echoing the request's group and action.
		/// </summary>
		public ModifyUserGroupResponseMessage ModifyUserGroupRequest(ModifyUserGroupRequestMessage Request, BPAManagementServerSession theSession)
		{
			WCFDebuggingFunnel(theSession);

			ResetSessionTimeout(theSession);

			ModifyUserGroupResponseMessage theResponse = new ModifyUserGroupResponseMessage();

			// The license check below returns this response without setting any result fields
			// itself, so whatever this call fills in is what the client receives in that case.
			SetDefaultResponseMessage(Request, theResponse);

			try
			{
				//Verify the license is correct.
				if ( !IsValidLicense() )
					return theResponse;

				// The caller is reloaded from the data manager instead of trusting the session
				// copy, so an account removed after login is refused here.
				UserConstruct theUser = (UserConstruct)m_DataManager.GetRecord(theSession.User.ID, ConstructType.User);

				if ( theUser == null )
				{
					theResponse.ResponseErrorText = Properties.Resources.YourUserAccountIsNoLongerRegisteredInTheSystem;
					theResponse.ResponseResultType = ResponseResultTypes.Exception;
					theResponse.ResponseResult = false;
					return theResponse;
				}

				// Echoing the request means refusals still tell the client which group and action
				// they concern; AddRecord, Create and Modify overwrite UserGroup further down.
				theResponse.UserGroup = Request.UserGroup;
				theResponse.Action = Request.Action;

				UserGroupConstruct theUserGroup = Request.UserGroup;

				switch ( Request.Action )
				{
					case ActionType.AddRecord :
						// An unknown ID yields null here, and the response then carries a null
						// group with no error set.
						theUserGroup = (UserGroupConstruct)m_DataManager.GetRecord(theUserGroup.ID, ConstructType.UserGroup);
						if ( theUserGroup != null )
							theUserGroup.Path = m_DataManager.GetPath(theUserGroup);

						theResponse.UserGroup = theUserGroup;

						break;
					case ActionType.Create :
						if ( !ValidateOperation(theUserGroup, theUser.ID, ItemPermissionType.Create) )
						{
							theResponse.ResponseErrorText = Properties.Resources.YouDoNotHaveTheRightsToAddAUserGroup;
							theResponse.ResponseResultType = ResponseResultTypes.UserDoesNotHaveRightToModifyConstruct;
							theResponse.ResponseResult = false;
							return theResponse;
						}

						// Unlike the other refusals, this one leaves ResponseResultType at
						// whatever default SetDefaultResponseMessage gave it.
						if ( !ValidateRootFolder(theUserGroup.ParentID, ConstructType.UserGroup) )
						{
							theResponse.ResponseErrorText = "This user group cannot be placed in this folder";
							theResponse.ResponseResult = false;
							return theResponse;
						}

						//Make sure we get only one operation at a time.
						lock ( m_AddUserGroupLock )
						{
							// Finding the name and creating the record happen under
							// m_AddUserGroupLock, so a second Create waits until the first record
							// exists before picking its name. Create accepts whatever name comes
							// back, even if it differs from the requested one, whereas Modify
							// refuses a changed name.
							string sName = FindGloballyUniqueName(theUserGroup.Name, theUserGroup.Type);

							ServerPropertiesConstruct theServerProperties = m_DataManager.GetServerProperties(BPAServerDataManager.BPASERVERPROPERTIESGUID);

							theUserGroup.Name = sName;
							theUserGroup.CreatedBy = theUser.ID;
							// New groups take the default staging state from the stored server
							// properties, read fresh rather than from m_ServerProperties.
							theUserGroup.CompletionState = theServerProperties.DefaultStaging;
							
							try
							{
								m_DataManager.CreateRecord(theUserGroup);
								
								// The record is reloaded after creation so the response and the
								// add-event log both use the stored version, including any fields
								// CreateRecord filled in.
								theUserGroup = (UserGroupConstruct)m_DataManager.GetRecord(theUserGroup.ID, ConstructType.UserGroup);

								theResponse.UserGroup = theUserGroup;
								
								m_LoggingManager.LogAddEvent(theUserGroup, theUser, theSession.SessionID);
							}
							catch ( Exception eError )
							{
								// The client receives a fixed message; the exception detail is
								// neither returned nor passed to ExceptionManager.
								theResponse.ResponseErrorText = Properties.Resources.ThereWasAProblemAddingTheUserGroup;
								theResponse.ResponseResultType = ResponseResultTypes.Exception;
								theResponse.ResponseResult = false;
								return theResponse;
							}
						}
						break;
					case ActionType.Delete :
						if ( !ValidateOperation(theUserGroup, theUser.ID, ItemPermissionType.Delete) )
						{
							theResponse.ResponseErrorText = Properties.Resources.YouDoNotHaveTheRightsToDeleteAUserGroup;
							theResponse.ResponseResultType = ResponseResultTypes.UserDoesNotHaveRightToModifyConstruct;
							theResponse.ResponseResult = false;
							return theResponse;
						}

						// Deletion is handed to DeleteConstruct with the caller and session ID;
						// the response keeps the group the client sent.
						DeleteConstruct(theUserGroup, theUser, theSession.SessionID);
						break;
					case ActionType.Modify :
						// The stored original is what the client's copy is compared against. If
						// the ID no longer exists this is null, the comparison below throws, and
						// the outer catch reports UnhandledException.
						UserGroupConstruct theOriginalUserGroup = (UserGroupConstruct)m_DataManager.GetRecord(theUserGroup.ID, ConstructType.UserGroup);

						// Toggling Enabled needs its own right on top of Edit, which is checked
						// next for every modification, so both must pass.
						if ( theUserGroup.Enabled != theOriginalUserGroup.Enabled )
						{
							if ( !ValidateOperation(theUserGroup, theUser.ID, ItemPermissionType.ToggleEnabled) )
							{
								theResponse.ResponseErrorText = Properties.Resources.YouDoNotHaveTheRightsToModifyThisObjectsEnabledSetting;
								theResponse.ResponseResultType = ResponseResultTypes.UserDoesNotHaveRightToModifyConstruct;
								theResponse.ResponseResult = false;
								return theResponse;
							}
						}

						if ( !ValidateOperation(theUserGroup, theUser.ID, ItemPermissionType.Edit) )
						{
							theResponse.ResponseErrorText = Properties.Resources.YouDoNotHaveTheRightsToModifyThisUserGroup;
							theResponse.ResponseResultType = ResponseResultTypes.UserDoesNotHaveRightToModifyConstruct;
							theResponse.ResponseResult = false;
							return theResponse;
						}

						// Folder rules are checked only when the parent changes, so a group
						// already in a folder can be edited in place without this test.
						if ( theOriginalUserGroup.ParentID != theUserGroup.ParentID )
						{
							if ( !ValidateRootFolder(theUserGroup.ParentID, ConstructType.UserGroup) )
							{
								theResponse.ResponseErrorText = string.Format(Properties.Resources.ThisXXXCannotBePlacedInThisFolder, "user group");
								theResponse.ResponseResultType = ResponseResultTypes.Exception;
								theResponse.ResponseResult = false;
								return theResponse;
							}
						}

						// Any difference between the requested name and what
						// FindGloballyUniqueName returns is treated as a clash. The rename is
						// logged before ManualUpdateRecord runs, so an update that throws still
						// leaves the rename entry.
						if ( theUserGroup.Name != theOriginalUserGroup.Name )
						{
							string sOriginalName = theOriginalUserGroup.Name;
							string sNewName = FindGloballyUniqueName(theUserGroup.Name, theUserGroup.Type);

							if ( theUserGroup.Name != sNewName )
							{
								theResponse.ResponseErrorText = Properties.Resources.AnItemWithThatNameAlreadyExistsInThisFolder;
								theResponse.ResponseResultType = ResponseResultTypes.Exception;
								theResponse.ResponseResult = false;
								return theResponse;
							}

							m_LoggingManager.LogRenameEvent(theUserGroup, sOriginalName, theUser, theSession.SessionID);
						}

						theResponse.UserGroup = theUserGroup;

						// The whole client object is saved as sent, attributed to the session's
						// user ID.
						m_DataManager.ManualUpdateRecord(theUserGroup, theSession.User.ID);

						m_LoggingManager.LogEditEvent(theUserGroup, theUser, theSession.SessionID);

						// Membership changes are found by comparing ID lists. Example: original
						// {A, B} and new {B, C} logs A as removed and C as added, with nothing for
						// B; removals are logged before additions.
						List<string> lOriginalUserIDs = theOriginalUserGroup.UserIDs.ToList<string>();
						List<string> lNewUserIDs = theUserGroup.UserIDs.ToList<string>();

						//Log removals from user group first.
						foreach ( string sOldID in lOriginalUserIDs )
						{
							if ( !lNewUserIDs.Contains(sOldID) )
							{
								// A user ID that no longer resolves is passed to the logger as
								// GetRecord returned it.
								AutomationConstruct theUserRemovedFromGroup = m_DataManager.GetRecord(sOldID, ConstructType.User);
								m_LoggingManager.LogUserGroupPropertiesEditEvent(theUserRemovedFromGroup, theUserGroup, theUser, theSession.SessionID, GeneralEventCode.RemovedUserFromUserGroup);
							}
						}

						//Log added users to user group.
						foreach ( string sNewID in lNewUserIDs )
						{
							if ( !lOriginalUserIDs.Contains(sNewID) )
							{
								AutomationConstruct theUserAddedToGroup = m_DataManager.GetRecord(sNewID, ConstructType.User);
								m_LoggingManager.LogUserGroupPropertiesEditEvent(theUserAddedToGroup, theUserGroup, theUser, theSession.SessionID, GeneralEventCode.AddedUserToUserGroup);
							}
						}

						break;
				}
			}
			catch ( Exception eError )
			{
				// Any exception not caught earlier, including a failed lookup or update in Modify,
				// ends here with the exception message sent back to the client.
				ExceptionManager.HandleServerException(m_EventLogSourceName, eError);
				theResponse.ResponseResult = false;
				theResponse.ResponseResultType = ResponseResultTypes.UnhandledException;
				theResponse.ResponseErrorText = eError.Message;
			}

			return theResponse;
		}

		/// <summary>
		/// AddRecord gathers the stored, management and execution server properties for display;
		/// Modify checks system permissions, saves every set and pushes side effects to connected
		/// sessions and the execution server.
		/// </summary>
		public ModifyServerPropertiesResponseMessage ModifyServerPropertiesRequest(ModifyServerPropertiesRequestMessage Request, BPAManagementServerSession theSession)
		{
			WCFDebuggingFunnel(theSession);

			ResetSessionTimeout(theSession);

			ModifyServerPropertiesResponseMessage theResponse = new ModifyServerPropertiesResponseMessage();

			SetDefaultResponseMessage(Request, theResponse);

			try
			{
				//Verify the license is correct.
				if ( !IsValidLicense() )
					return theResponse;

				UserConstruct theUser = (UserConstruct)m_DataManager.GetRecord(theSession.User.ID, ConstructType.User);

				if ( theUser == null )
				{
					theResponse.ResponseErrorText = Properties.Resources.YourUserAccountIsNoLongerRegisteredInTheSystem;
					// This refusal uses NotApplicable, where the user group method uses Exception
					// for the same condition.
					theResponse.ResponseResultType = ResponseResultTypes.NotApplicable;
					theResponse.ResponseResult = false;
					return theResponse;
				}

				theResponse.Action = Request.Action;
				theResponse.ServerProperties = Request.ServerProperties;

				ServerPropertiesConstruct theNewProperties = Request.ServerProperties;

				switch ( Request.Action )
				{
					case ActionType.AddRecord:
						ServerPropertiesConstruct theManagementServerProperties = m_DataManager.GetServerProperties(BPAServerDataManager.BPASERVERPROPERTIESGUID);

						// DataStore and ConnectionString are taken from this server's
						// m_ManagementServerProperties instead of the stored record.
						theManagementServerProperties.DataStore = m_ManagementServerProperties.DataStore;
						theManagementServerProperties.ConnectionString = m_ManagementServerProperties.ConnectionString;

						theResponse.ServerProperties = theManagementServerProperties;
						theResponse.ManagementServerProperties = m_ManagementServerProperties;
						try
						{
							// If the execution server cannot be reached the error is swallowed and
							// ExecutionServerProperties stays unset in the response.
							theResponse.ExecutionServerProperties = m_CommBridge.GetExecutionServerPropertiesRequested();
						}
						catch ( Exception eError ) {}

						break;
					case ActionType.Modify:
						ServerPropertiesConstruct theOldProperties = m_DataManager.GetServerProperties(BPAServerDataManager.BPASERVERPROPERTIESGUID);

						// Three rights are involved: triggering toggle and revision management are
						// each required only if their fields changed, and the general Modify right
						// is required in every case.
						if ( theOldProperties.Enabled != theNewProperties.Enabled )
						{
							if ( !ValidateSystemOperation(theUser.ID, SystemPermissionType.ToggleServerTriggering) )
							{
								theResponse.ResponseErrorText = Properties.Resources.YouDoNotHaveTheRightsToModifySystemTriggering;
								theResponse.ResponseResultType = ResponseResultTypes.UserDoesNotHaveRightToModifyConstruct;
								theResponse.ResponseResult = false;
								return theResponse;
							}
						}

						if ( theNewProperties.VersionTrimValue != theOldProperties.VersionTrimValue || theNewProperties.VersionBehavior != theOldProperties.VersionBehavior )
						{
							if ( !ValidateSystemOperation(theUser.ID, SystemPermissionType.ModifyRevisionManagement) )
							{
								theResponse.ResponseErrorText = Properties.Resources.YouDoNotHaveTheRightsToModifyTheRevisionManagementSettings;
								theResponse.ResponseResultType = ResponseResultTypes.UserDoesNotHaveRightToModifyConstruct;
								theResponse.ResponseResult = false;
								return theResponse;
							}
						}

						if ( !ValidateSystemOperation(theUser.ID, SystemPermissionType.Modify) )
						{
							theResponse.ResponseErrorText = Properties.Resources.YouDoNotHaveTheRightsToModifyTheseProperties;
							theResponse.ResponseResultType = ResponseResultTypes.UserDoesNotHaveRightToModifyConstruct;
							theResponse.ResponseResult = false;
							return theResponse;
						}

						//AM-2584 Copy certain settings onto the server properties objects that will be saved since they cannot be saved via this dialog.
						Request.ExecutionServerProperties.DataStore = Request.ServerProperties.DataStore;
						// Modify needs the client to send ExecutionServerProperties and
						// ManagementServerProperties; a null one throws here, before anything is
						// saved, and is reported as UnhandledException.
						Request.ManagementServerProperties.DataStore = Request.ServerProperties.DataStore;

						Request.ExecutionServerProperties.ConnectionString = Request.ServerProperties.ConnectionString;
						Request.ManagementServerProperties.ConnectionString = Request.ServerProperties.ConnectionString;
						//AM-2585 Also Copy the IP addresses of the servers since these cannot be changed from a remote management console.
						Request.ManagementServerProperties.ExecutionServerHost = m_ManagementServerProperties.ExecutionServerHost;
						Request.ManagementServerProperties.InterServerPort = m_ManagementServerProperties.InterServerPort;
						Request.ManagementServerProperties.ManagementServerPort = m_ManagementServerProperties.ManagementServerPort;
						Request.ManagementServerProperties.ServerID = m_ManagementServerProperties.ServerID;

						// Saving runs in order: stored record, in-memory copies, holidays file,
						// local management settings, then the execution server. An exception at
						// any step leaves the earlier steps in place.
						m_DataManager.ManualUpdateRecord(Request.ServerProperties, theSession.User.ID);
						this.m_ServerProperties = Request.ServerProperties;
						// The data manager's version settings are updated alongside so later
						// revisions follow the new behavior and trim value straight away.
						m_DataManager.VersionBehavior = Request.ServerProperties.VersionBehavior;
						m_DataManager.VersionTrimValue = Request.ServerProperties.VersionTrimValue;

						string sFolderLocation = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Belvenex\Belvenex Enterprise 2022\");

						// The folder string ends in a separator, so plain concatenation forms the
						// file path; the holidays text is written as UTF-16.
						FileUtilities.WriteAllText(sFolderLocation + "Holidays.aho", Request.ServerProperties.DefaultHolidays, Encoding.Unicode);
						m_ManagementServerProperties = Request.ManagementServerProperties;
						// SaveServerProperties takes no arguments, so the new management settings
						// must be in the field before it runs.
						SaveServerProperties();

						try
						{
							// A failed push to the execution server is ignored, so the local save
							// stands even if that server was not updated.
							m_CommBridge.ExecutionServerPropertiesModified(Request.ExecutionServerProperties, null);
						}
						catch ( Exception eError ) {}

						// Exactly one log entry is written: a revision-management event if
						// behavior, date or trim value changed, otherwise a general properties
						// event. Example: a change to VersionDate alone logs the revision event
						// only.
						bool bVersionValueLog = false;

						if ( theOldProperties.VersionBehavior != theNewProperties.VersionBehavior || theOldProperties.VersionDate != theNewProperties.VersionDate || theOldProperties.VersionTrimValue != theNewProperties.VersionTrimValue )
						{
							bVersionValueLog = true;
							m_LoggingManager.LogRevisionManagementPropertiesEditEvent(theUser, theSession.SessionID);
						}

						if ( !bVersionValueLog )
							m_LoggingManager.LogSystemPropertiesEditEvent(theUser, theSession.SessionID);

						// A change to GlobalTriggering is broadcast only to asset configuration
						// manager clients.
						if ( theOldProperties.GlobalTriggering != Request.ServerProperties.GlobalTriggering )
						{
							NotifyOfTriggeringToggleRequestMessage theMessage = new NotifyOfTriggeringToggleRequestMessage();
							theMessage.TriggeringEnabled = Request.ServerProperties.GlobalTriggering;
							SendMessageToAllClientsOfTypeRequested(theMessage, ClientType.AssetConfigurationManager);
						}

						if ( theOldProperties.EnableTimeout != Request.ServerProperties.EnableTimeout )
						{
							// When EnableTimeout flips, sessions of both client types are
							// adjusted: turning it off stops every session's timer, turning it on
							// starts timers only for sessions whose user ID is in TimeoutUserIDs.
							List<BPAManagementServerSession> lSessions = m_WCFServer.GetSessionsFromClientType(ClientType.AssetConfigurationManager);
							List<BPAManagementServerSession> lSessions2 = m_WCFServer.GetSessionsFromClientType(ClientType.ManagementConsole);

							lSessions.AddRange(lSessions2);

							if ( !Request.ServerProperties.EnableTimeout )//When disabling the timeout set the timer to be disabled for all logged in sessions.
							{
								foreach ( BPAManagementServerSession theManageSession in lSessions )
									TurnOffSessionTimeout(theManageSession);
							}
							else//Otherwise check individual users for if they are in the list, and turn the timer on for those people.
							{
								foreach ( BPAManagementServerSession theManageSession in lSessions )
								{
									if ( Request.ServerProperties.TimeoutUserIDs.Contains(theManageSession.User.ID) )
									{
										TurnOnSessionTimeout(theManageSession);
									}
								}
							}
						}

						// While timeouts are enabled, changes to the per-user list are applied to
						// live sessions. Example: old {U1, U2} and new {U2, U3} turns U1's timer
						// off and U3's on. When timeouts were just enabled, a session can be
						// turned on both here and in the block above.
						if ( Request.ServerProperties.EnableTimeout )
						{
							List<string> lUsersThatTimeoutWasFalseFor = new List<string>();

							foreach ( string sUser in theOldProperties.TimeoutUserIDs )
							{
								if ( !Request.ServerProperties.TimeoutUserIDs.Contains(sUser) )
									lUsersThatTimeoutWasFalseFor.Add(sUser);
							}

							List<string> lUsersThatTimeoutWasTrueFor = new List<string>();

							foreach ( string sUser in Request.ServerProperties.TimeoutUserIDs )
							{
								if ( !theOldProperties.TimeoutUserIDs.Contains(sUser) )
									lUsersThatTimeoutWasTrueFor.Add(sUser);
							}

							if ( lUsersThatTimeoutWasTrueFor.Count > 0 || lUsersThatTimeoutWasFalseFor.Count > 0 )
							{
								List<BPAManagementServerSession> ltheManagementSessions = m_WCFServer.GetSessionsFromClientType(ClientType.AssetConfigurationManager);
								List<BPAManagementServerSession> ltheManagementSessions2 = m_WCFServer.GetSessionsFromClientType(ClientType.ManagementConsole);

								ltheManagementSessions.AddRange(ltheManagementSessions2);

								foreach ( BPAManagementServerSession theManageSession in ltheManagementSessions )
								{
									if ( lUsersThatTimeoutWasFalseFor.Contains(theManageSession.User.ID) )
										TurnOffSessionTimeout(theManageSession);

									if ( lUsersThatTimeoutWasTrueFor.Contains(theManageSession.User.ID) )
										TurnOnSessionTimeout(theManageSession);
								}
							}
						}

						//AM-1281: Avoid Console hang up.
						Task.Factory.StartNew(() =>
						{
							//Rebind back to itself for execution server otherwise configuration settings will not be sent back to the configuration manager.
							try
							{
								// This task runs after the response is returned, so DNS lookups
								// and rebinding do not hold up the console. Old endpoints are
								// unbound, the execution host is resolved, its addresses are
								// appended to the new endpoint list and each entry is bound; any
								// failure stops the rest and is ignored.
								foreach ( AutomationServerEndpoint theEndpoint in theOldProperties.ExecutionServerDnsNames )
									m_CommBridge.UnbindExecutionServer(theEndpoint.Host, Request.ExecutionServerProperties.InterServerPort);

								IPHostEntry theEntry = Dns.GetHostEntry(m_ManagementServerProperties.ExecutionServerHost);

								foreach ( IPAddress theAddress in theEntry.AddressList )
								{
									// Only IPv4 addresses become endpoints.
									if ( theAddress.AddressFamily == AddressFamily.InterNetwork )
									{
										AutomationServerEndpoint theEndpoint = new AutomationServerEndpoint();
										theEndpoint.Host = theAddress.ToString();
										theEndpoint.Port = Request.ExecutionServerProperties.InterServerPort;
										Request.ExecutionServerProperties.ExecutionServerDnsNames.Add(theEndpoint);
									}
								}

								// Each bind uses the request's InterServerPort, not the Port
								// stored on the endpoint.
								foreach ( AutomationServerEndpoint theEndpoint in Request.ExecutionServerProperties.ExecutionServerDnsNames )
									m_CommBridge.BindExecutionServer(theEndpoint.Host, Request.ExecutionServerProperties.InterServerPort, null);
							}
							catch ( System.Exception eBindError )
							{
								//Errors are ignored; this means the execution server is off the network.
							}
						});
						break;
				}
			}
			catch ( Exception eError )
			{
				// Exceptions from the background rebind task never reach this handler, since that
				// task runs after this method has returned.
				ExceptionManager.HandleServerException(m_EventLogSourceName, eError);
				theResponse.ResponseResult = false;
				theResponse.ResponseResultType = ResponseResultTypes.UnhandledException;
				theResponse.ResponseErrorText = eError.Message;
			}

			return theResponse;
		}
		#endregion
		#endregion
	}
}
