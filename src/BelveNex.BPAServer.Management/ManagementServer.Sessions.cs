/*
 * Manages client sessions on the management server. OpenSessionRequest runs under a lock on
 * m_WCFServer and goes through fixed checks in order: credentials, failed-password lockout,
 * disabled-account and concurrent-login rules, then license validity and per-client-type seats; it
 * binds the user to the session only after the credential checks pass. The session timeout methods
 * all share the session's TimeoutTimer field, and a fired timer sends the client a close request
 * and disposes itself. The file also holds license helper checks, a push of reloaded workflows
 * affected by a trigger change, and name-uniqueness checks for credentials and vault connections.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.ServiceModel;
using System.Security.Cryptography;
using System.Threading;

using BelveNex.Utilities.v11;
using BelveNex.Constructs.v11;
using BelveNex.Constructs.v11.Licensing;
using BelveNex.Communications.Server;
using BelveNex.Messages.WCF;
using BelveNex.BPAServer.Migration.v11;

namespace BelveNex.BPAServer.Management
{
	public partial class ManagementServer : ServerBase, IBPAManagementServer, IServiceImplementor, IManagementServer, IImportHelper, IExportHelper
	{
		/// <summary>
		/// Lowercases both IDs so the trigger match ignores case, collects each workflow that has
		/// at least one matching trigger, reloads each from the data manager and passes the list to
		/// the comm bridge.
		/// </summary>
		private void NotifyAgentsOfTriggerChanges(string TriggerID, ConstructCollection WorkFlows)
		{
			string TriggerIDToLower = TriggerID.ToLower();
			// Keyed by workflow ID, so a workflow that appears more than once in the collection is
			// sent only once.
			Dictionary<string, WorkFlowConstruct> WorkFlowsToSend = new Dictionary<string, WorkFlowConstruct>();
			for (int Idx = 0; Idx < WorkFlows.Count; Idx++)
			{
				WorkFlowConstruct aWorkFlow = (WorkFlowConstruct)WorkFlows[Idx];
				foreach (WorkFlowTriggerConstruct aTrigger in aWorkFlow.Triggers)
				{
					string ConstructIDToLower = aTrigger.ConstructID.ToLower();
					if (ConstructIDToLower == TriggerIDToLower)
					{
						if (!WorkFlowsToSend.ContainsKey(aWorkFlow.ID)) WorkFlowsToSend.Add(aWorkFlow.ID, aWorkFlow);
						// One matching trigger is enough, so the rest of this workflow's triggers
						// are skipped.
						break;
					}
				}
			}
			List<WorkFlowConstruct> UpdatedWorkFlows = new List<WorkFlowConstruct>();
			foreach (WorkFlowConstruct aWorkFlow in WorkFlowsToSend.Values)
			{
				// Get the WorkFlow from the data manager so that it has all of it's children objects.
				WorkFlowConstruct theWorkFlow = (WorkFlowConstruct) m_DataManager.GetRecord(aWorkFlow.ID, ConstructType.WorkFlow);
				UpdatedWorkFlows.Add(theWorkFlow);
			}

			//Notify the agents
			try
			{
				// Both branches send the same reloaded list; any exception from either is
				// swallowed below, leaving the saved triggers in place.
				if(USE_ASYNC_COMMBRIDGE)
				{
					m_CommBridge.WorkflowsModifiedAsync(UpdatedWorkFlows);
				}
				else
				{ 
					m_CommBridge.WorkflowsModified(UpdatedWorkFlows);
				}
			}
			catch (Exception)
			{ 
				// Doe nothing, don't want to kill the machine, the updated triggers were saved.
			}
		}

		#region License Manager Support Methods

		/// <summary>
		/// True only when the key is valid and the license marks this server as the primary
		/// management server; an invalid key returns before the primary flag is read.
		/// </summary>
		private bool IsValidLicense()
		{
			bool bIsValid = false;

			//Get the information from the core License Manager.
			LicenseKeyInfo info;
			info = null;
			m_LicenseManager.GetLicenseKeyInfo(ref info);

			if (!info.IsKeyValid)
			{
				Debug.WriteLine("Management Server: IsValidLicense() = False");
				return false;
			}

			//If this is the primary management server return true.
			if (info.PrimaryManagementServer) bIsValid = true;

			//Debugging.
			Debug.WriteLine("Management Server: IsValidLicense() = {0}", bIsValid);

			//Return the valid license status.
			return bIsValid;
		}
        
		private void LicensesChanged()
		{
			//Do nothing, instead of reloading the license or updating it for each and every connected
			//client. This should be called when the keys need to reload.
		}

		/// <summary>
		/// Refuses only when the license has the API disabled and the user's ID differs from the
		/// fixed ID compared below; every other combination passes.
		/// </summary>
		public bool IsValidAPIUser(string userName)
		{
			LicenseKeyInfo info = null;
			m_LicenseManager.GetLicenseKeyInfo(ref info);

			string id = m_DataManager.GetUserByUsername(userName).ID;
			bool isAdmin = id == "{6AD627E8-373B-4104-81B7-9670A9D2F430}";

			if (!info.ApiEnabled && !isAdmin)
				return false;

			return true;
		}



		/// <summary>
		/// Runs the main license check first, then reads the license info again and additionally
		/// requires ApiEnabled.
		/// </summary>
		public bool IsValidAPILicense()
		{
            bool apiValid = false;

			//Check the main license
			if (!IsValidLicense()) return apiValid;

			//Get the information from the core License Manager.
			LicenseKeyInfo info = null;
			m_LicenseManager.GetLicenseKeyInfo(ref info);

			//Check and see if we have the api enabled by the license
			if (info.PrimaryManagementServer && info.ApiEnabled) apiValid = true;

			//Return the valid license status.
			return apiValid;
		}

		#endregion License Manager Support Methods


		/// <summary>
		/// Timer callback whose state is the list built in TurnOnSessionTimeout, holding the
		/// session ID at index 0.
		/// </summary>
		private void Session_TimeoutTimerFired(object parameters)
		{
			List<object> paramList = (List<object>)parameters;

			string theSessionID = (string)paramList[0];

			// Send close session request to client
			CloseSessionRequestMessage aRequest = new CloseSessionRequestMessage();

			this.SendMessageToSpecificClientRequested(aRequest, theSessionID);
			// The session is looked up by ID after the close request is sent;
			// TurnOffSessionTimeout does nothing if this lookup returns null.
			BPAManagementServerSession theSession = m_WCFServer.GetSessionFromSessionID(theSessionID);

			//Turn off the session timeout 
			TurnOffSessionTimeout(theSession);
		}
		/// <summary>
		/// Arms a one-shot idle timer. Any existing timer is turned off first, so a session never
		/// holds two. Example: a TimeoutPeriod of 15 gives 15 * 60 * 1000 = 900000 ms.
		/// </summary>
		private void TurnOnSessionTimeout(BPAManagementServerSession theSession)
		{
			List<object> paramList = new List<object>();
			// A copy of the session ID is passed as the timer state, so the callback finds the
			// session by ID rather than holding the object.
			paramList.Add((string)theSession.SessionID.Clone());
			TurnOffSessionTimeout(theSession);

			// Timeout period is in minutes, but timer length is in ms, so convert it.
			int theTimeoutPeriod = (m_ServerProperties.TimeoutPeriod * 60 * 1000);

			// Created stopped and stored on the session before Change starts it, so the field is
			// set before the callback can run; the Infinite period makes it fire once.
			theSession.TimeoutTimer = new System.Threading.Timer(new System.Threading.TimerCallback(this.Session_TimeoutTimerFired), paramList, Timeout.Infinite, Timeout.Infinite);
			theSession.TimeoutTimer.Change(theTimeoutPeriod, Timeout.Infinite);
		}

		/// <summary>
		/// Reads the field once, locks on that timer, and checks that the field still points at it
		/// before stopping and disposing it. A turn-off that races with another turn-off, or with a
		/// replacement, then disposes the timer only once. A null session or a missing timer is a
		/// no-op.
		/// </summary>
		private void TurnOffSessionTimeout(BPAManagementServerSession theSession)
		{
			System.Threading.Timer theTimer = (theSession != null) ? theSession.TimeoutTimer : null;
			if (theTimer != null)
			{
				lock (theTimer)
				{
					if (theSession.TimeoutTimer == theTimer)
					{
						theTimer.Change(Timeout.Infinite, Timeout.Infinite);
						theTimer.Dispose();
						theSession.TimeoutTimer = null;
					}
				}
			}
		}

		/// <summary>
		/// Marks the session as used; a null session is ignored.
		/// </summary>
		protected void WCFDebuggingFunnel(BPAManagementServerSession theSession)
		{
			if (theSession != null)
				theSession.Used = true;
		}

		/// <summary>
		/// Pushes the one-shot deadline back to a full TimeoutPeriod from now. It never creates a
		/// timer, and it uses the same lock-and-recheck as TurnOffSessionTimeout so it does not
		/// touch a timer that has just been cleared.
		/// </summary>
		protected void ResetSessionTimeout(BPAManagementServerSession theSession)
		{
			System.Threading.Timer theTimer = (theSession != null) ? theSession.TimeoutTimer : null;
			if (theTimer != null)
			{
				//Get the TimeoutPeriod and convert it to ms+
				int theTimeoutPeriod = (m_ServerProperties.TimeoutPeriod * 60 * 1000);
				lock (theTimer)
				{
					if (theSession.TimeoutTimer == theTimer)
						theTimer.Change(theTimeoutPeriod, Timeout.Infinite);
				}
			}
		}

		/// <summary>
		/// The lock on m_WCFServer serializes opens, so the seat count and the concurrent-login
		/// scan see a stable set of sessions. Each refusal sets the reason on the response, logs
		/// the attempt and returns at once. On success, eReason is still NoConnectionRefusal when
		/// the response is configured at the end.
		/// </summary>
		public OpenSessionResponseMessage OpenSessionRequest(OpenSessionRequestMessage Request, ref BPAManagementServerSession theSession)
		{
			lock (m_WCFServer)
			{
				//Debugging
				WCFDebuggingFunnel(theSession);

				OpenSessionResponseMessage aResponse = new OpenSessionResponseMessage();
				SetDefaultResponseMessage(Request, aResponse);

				try
				{
					ConnectionRefusedReason eReason = ConnectionRefusedReason.NoConnectionRefusal;
					ClientType nClientType = Request.ClientType;
					string ClientVersion = Request.ClientVersion;
					UserConstruct aUser = null;

					//Validate the client.
					try
					{
						//Check that the user exists and user information is valid.
						switch (nClientType)
						{
							// Each of these client types authenticates by username and password;
							// any other type falls to default and is refused as InvalidClient.
							case ClientType.Admin:
							case ClientType.Web:
							case ClientType.Supervisor:
							case ClientType.User:
							case ClientType.API_Enterprise:
							case ClientType.API_Remote:
							case ClientType.API_Remote_Enterprise:
							case ClientType.API_Supervisor:
							case ClientType.Wizard:
								aUser = (UserConstruct)m_DataManager.GetUserByUsernameAndPassword(Request.Username, Request.Password);
								// A null lookup means the username and password did not resolve to
								// a user, and the client is refused as InvalidUser.
								if (aUser == null)
								{
									eReason = ConnectionRefusedReason.InvalidUser;
									this.ConfigOpenSessionResponseMessage(ref aResponse, eReason);

									//Logging
									this.m_LoggingManager.LogClientConnectAttempt(Request.ClientType, null, theSession.SessionID, theSession.ClientIP, aUser, Request.ClientName, Request.OSUser);
									return aResponse;
								}

								//Check and see if password is wrong
								if (!aUser.ValidatePassword(Request.Password))
								{
									//Check and see if lockout is enabled
									if (m_ServerProperties.EnableLockout)
									{
										// Failed-password timestamps are kept per user ID; the
										// dictionary lock covers creating the entry and the whole
										// lockout decision.
										lock(this.m_UserIDToLoginAttempts)
										{
											if (!this.m_UserIDToLoginAttempts.ContainsKey(aUser.ID))
												this.m_UserIDToLoginAttempts.Add(aUser.ID, new List<DateTime>());

											List<DateTime> attempts = this.m_UserIDToLoginAttempts[aUser.ID];
											lock(attempts)
											{
												//Add the new date to the timestamp list
												attempts.Add(DateTime.UtcNow);
											}
											//Check to see if we should lockout
											if (attempts.Count >= m_ServerProperties.AttemptCount)
											{
												// Once the count reaches AttemptCount, timestamps
												// older than AttemptPeriod minutes are pruned.
												// Example: AttemptCount 3 and AttemptPeriod 10, with
												// failures 30, 5 and 1 minutes ago; the 30-minute
												// entry is removed, 2 remain and no lockout occurs.
												// One more failure within ten minutes makes 3 and
												// locks the account.
												int attemptCount = 0;
												// Walks from the end so RemoveAt does not shift
												// entries not yet visited.
												for (int i=attempts.Count-1; i > -1; i--)
												{
													if (attempts[i] > DateTime.UtcNow.AddMinutes(0 - m_ServerProperties.AttemptPeriod))
														attemptCount++;
													else attempts.RemoveAt(i);
												}
												if (attempts.Count >= m_ServerProperties.AttemptCount)
												{
													// Only an enabled account is locked out: it is
													// disabled, stamped with LockedOutOn, saved and
													// logged under the built-in user, and refused as
													// ExcessivePasswordFailures. An already disabled
													// account falls through to InvalidUser.
													if (aUser.Enabled)
													{
														aUser.Enabled = false;
														aUser.LockedOutOn = DateTime.UtcNow; 
														m_DataManager.UpdateRecord(aUser, ServerConstants.c_BuiltInHLUser);
														this.m_LoggingManager.LogDisableEvent(aUser, ServerConstants.c_BuiltInHLUser, theSession.SessionID);
														eReason = ConnectionRefusedReason.ExcessivePasswordFailures;
														this.ConfigOpenSessionResponseMessage(ref aResponse, eReason);

														//Logging
														this.m_LoggingManager.LogClientConnectAttempt(Request.ClientType, null, theSession.SessionID, theSession.ClientIP, aUser, Request.ClientName, Request.OSUser);
														return aResponse;
													}
												}
											}
										}
									}
									
									// A wrong password that does not trigger a fresh lockout gets
									// the same InvalidUser reason as an unknown user.
									eReason = ConnectionRefusedReason.InvalidUser;
									this.ConfigOpenSessionResponseMessage(ref aResponse, eReason);
									//Logging
									this.m_LoggingManager.LogClientConnectAttempt(Request.ClientType, null, theSession.SessionID, theSession.ClientIP, aUser, Request.ClientName, Request.OSUser);
									return aResponse;
								}

								//Check if the user is disabled, disable lockout option to avoid spoofing.
								if (!aUser.Enabled)
								{
									//check if a lockout has ever happen
									if (aUser.LockedOutOn == InfoManager.GetMinDateTime())
									{
										// LockedOutOn equal to the minimum date means no lockout
										// was ever recorded, so a disabled user is refused with no
										// time limit.
										eReason = ConnectionRefusedReason.UserConnectionsDisabled;
										ConfigOpenSessionResponseMessage(ref aResponse, eReason);

										//Logging
										this.m_LoggingManager.LogClientConnectAttempt(Request.ClientType, null, theSession.SessionID, theSession.ClientIP, aUser, Request.ClientName, Request.OSUser);
										return aResponse;
									}

									// A locked-out user is refused until LockoutPeriod minutes
									// after LockedOutOn. Example: locked at 10:00 with a period of
									// 30 means refused until 10:30; after that the user continues
									// while still disabled and is re-enabled further down.
									if (DateTime.UtcNow < aUser.LockedOutOn.AddMinutes(m_ServerProperties.LockoutPeriod))
									{
										eReason = ConnectionRefusedReason.UserConnectionsDisabled;
										ConfigOpenSessionResponseMessage(ref aResponse, eReason);

										//Logging
										m_LoggingManager.LogClientConnectAttempt(Request.ClientType, null, theSession.SessionID, theSession.ClientIP, aUser, Request.ClientName, Request.OSUser);
										return aResponse;
									}
								}

								//Prevent more than one concurrent login.
								if (this.m_ServerProperties.DisableConcurrentLogin)
								{
									// The fixed ID is exempt from the single-login rule.
									if (aUser.ID != "{6AD627E8-373B-4104-81B7-9670A9D2F430}")
									{
										// Checked only when the session's own ClientType is User
										// or Web. Sessions of both types are pooled, so a user
										// already connected as one type cannot also connect as the
										// other.
										if (theSession.ClientType == ClientType.User ||
											theSession.ClientType == ClientType.Web)
										{
											List<BPAManagementServerSession> working = this.m_WCFServer.GetSessionsFromClientType(ClientType.User);
											List<BPAManagementServerSession> mobileDev = this.m_WCFServer.GetSessionsFromClientType(ClientType.Web);
											working.AddRange(mobileDev);

											foreach (BPAManagementServerSession aSession in working)
											{
												// The current session is skipped by SessionID so it
												// does not count against itself.
												if (theSession.SessionID != aSession.SessionID && aUser.ID == aSession.User.ID)
												{
													eReason = ConnectionRefusedReason.ConcurrentLoginDisabled;
													ConfigOpenSessionResponseMessage(ref aResponse, eReason);

													//Logging
													m_LoggingManager.LogClientConnectAttempt(Request.ClientType, null, theSession.SessionID, theSession.ClientIP, aUser, Request.ClientName, Request.OSUser);
													return aResponse;
												}
											}
										}
									}
								}

								// The user is bound to the session here, before the license
								// checks, which can still refuse the connection.
								theSession.User = aUser;
								break;

							default:
								eReason = ConnectionRefusedReason.InvalidClient;

								this.ConfigOpenSessionResponseMessage(ref aResponse, eReason);

								//Logging
								this.m_LoggingManager.LogClientConnectAttempt(Request.ClientType, null, theSession.SessionID, theSession.ClientIP, aUser, Request.ClientName, Request.OSUser);

								return aResponse;
						}    //switch(nClientType)

						//Get the information from the core License Manager.
						LicenseKeyInfo info = null;
						// With an invalid key, a user holding both system permissions is refused
						// as NoLicensesAvailable with a status-specific text; anyone else is
						// refused as UserConnectionsDisabled. Either way the connection is
						// refused.
						m_LicenseManager.GetLicenseKeyInfo(ref info);

						//Check to see if this is a normal license
						if (!info.IsKeyValid)
						{
							//Are we trying to connect with admin?
							if (!(ValidateSystemOperation(aUser.ID,SystemPermissionType.AccessSystemInformation)
								&& ValidateSystemOperation(aUser.ID,SystemPermissionType.ModifySystemSettings)))
							{
								//Not admin, reject connection
								eReason = ConnectionRefusedReason.UserConnectionsDisabled;
								ConfigOpenSessionResponseMessage(ref aResponse, eReason);
								aResponse.AuthenticationResultCode = AuthenticationResult.NoLicenseFoundNonAdminUser;
								aResponse.ResponseErrorText = "Current licensing is invalid, and this user does not have permissions to access licensing.";
								m_LoggingManager.LogClientConnectAttempt(Request.ClientType, null, theSession.SessionID, theSession.ClientIP, aUser, Request.ClientName, Request.OSUser);
                                
								return aResponse;
							}

							eReason = ConnectionRefusedReason.NoLicensesAvailable;
							ConfigOpenSessionResponseMessage(ref aResponse, eReason);
							aResponse.AuthenticationResultCode = AuthenticationResult.NoLicenseFoundAdminUser;
							//Set the description based on state.
							switch (info.StatusFlag)
							{
								case LicenseKeyStatusFlag.Valid_KeyExpired:
									aResponse.ResponseErrorText = "License key has expired";
									break;
								case LicenseKeyStatusFlag.Invalid_HardwareChanged:
									aResponse.ResponseErrorText = "License key no longer matches hardware";
									break;
								case LicenseKeyStatusFlag.Invalid_KeysExhausted:
								case LicenseKeyStatusFlag.Invalid_KeyDisabled:
								case LicenseKeyStatusFlag.Invalid_SpecifiedKeyNotExists:
								case LicenseKeyStatusFlag.Invalid_UnsupportedVersion:
									aResponse.ResponseErrorText = "No Belvenex Enterprise license";
									break;
							}
							m_LoggingManager.LogClientConnectAttempt(Request.ClientType, null, theSession.SessionID, theSession.ClientIP, aUser, Request.ClientName, Request.OSUser);
							return aResponse;
						}

						// A valid key on a non-primary server refuses every client type.
						if (!info.PrimaryManagementServer)
						{
							eReason = ConnectionRefusedReason.NoLicensesAvailable;
							ConfigOpenSessionResponseMessage(ref aResponse, eReason);

							aResponse.ResponseErrorText = "No Belvenex Enterprise license";
							aResponse.AuthenticationResultCode = AuthenticationResult.NoLicenseFoundAdminUser;

							m_LoggingManager.LogClientConnectAttempt(Request.ClientType, null, theSession.SessionID, theSession.ClientIP, aUser, Request.ClientName, Request.OSUser);
							return aResponse;
						}

						
						//Check and see if this is a normal license.
						switch (nClientType)
						{
							// No seat check applies to Admin here.
							case ClientType.Admin:
								//We allow administrator to connect, regardless of license status.
								break;

							case ClientType.User:
								// Zero designer seats refuses outright, with its own text.
								int nNumDesigners = info.BPA_Dev;
								if (nNumDesigners == 0)
								{
									eReason = ConnectionRefusedReason.NoLicensesAvailable;
									ConfigOpenSessionResponseMessage(ref aResponse, eReason);
									aResponse.ResponseErrorText = "No DevTools license";
									aResponse.AuthenticationResultCode = AuthenticationResult.NoLicenseFoundAdminUser;

									m_LoggingManager.LogClientConnectAttempt(Request.ClientType, null, theSession.SessionID, theSession.ClientIP, aUser, Request.ClientName, Request.OSUser);
									return aResponse;
								}

								// Used seats are counted as the current User sessions, and the
								// client is refused when used is greater than or equal to total.
								// Example: 5 seats with 5 sessions is refused; 5 seats with 4
								// sessions is accepted, and the response reports 5 used after the
								// increment below.
								int nUsedDesignerLicenses = this.m_WCFServer.GetSessionsFromClientType(ClientType.User).Count;
								aResponse.TotalAccessLicenses = nNumDesigners;
								aResponse.UsedAccessLicenses = nUsedDesignerLicenses;
								if (nUsedDesignerLicenses >= nNumDesigners)
								{
									eReason = ConnectionRefusedReason.NoLicensesAvailable;
									ConfigOpenSessionResponseMessage(ref aResponse, eReason);
									m_LoggingManager.LogClientConnectAttempt(Request.ClientType, null, theSession.SessionID, theSession.ClientIP, aUser, Request.ClientName, Request.OSUser);
									return aResponse;
								}
								
								aResponse.UsedAccessLicenses++;
								break;

							case ClientType.Web:
								// Web only requires a nonzero BPA_Web; there is no per-session
								// count.
								int nNumWeb = info.BPA_Web;
								if (nNumWeb == 0)
								{
									eReason = ConnectionRefusedReason.NoLicensesAvailable;
									ConfigOpenSessionResponseMessage(ref aResponse, eReason);
									aResponse.ResponseErrorText = "No Web SMC license";
									aResponse.AuthenticationResultCode = AuthenticationResult.NoLicenseFoundAdminUser;

									m_LoggingManager.LogClientConnectAttempt(Request.ClientType, null, theSession.SessionID, theSession.ClientIP, aUser, Request.ClientName, Request.OSUser);
									return aResponse;
								}

								break;

							// These types pass with no seat check.
							case ClientType.API_Remote:
							case ClientType.API_Enterprise:
							case ClientType.API_Remote_Enterprise:
							case ClientType.API_Supervisor:
							case ClientType.Wizard:
								//We don't allow an additional connection at this point.
								break;

							default:
								eReason = ConnectionRefusedReason.InvalidClient;
								ConfigOpenSessionResponseMessage(ref aResponse, eReason);
								m_LoggingManager.LogClientConnectAttempt(Request.ClientType, null, theSession.SessionID, theSession.ClientIP, aUser, Request.ClientName, Request.OSUser);
								return aResponse;
						}

						//Check and see if billing for the user key is enabled.
						if (aUser.ID != "{6AD627E8-373B-4104-81B7-9670A9D2F430}")
						{
							if (!info.UsersEnabled)
							{
								eReason = ConnectionRefusedReason.MaximumUserSeats;
								ConfigOpenSessionResponseMessage(ref aResponse, eReason);
								aResponse.ResponseErrorText = "Users other than Administrator are not active with the current license.";
								m_LoggingManager.LogClientConnectAttempt(Request.ClientType, null, theSession.SessionID, theSession.ClientIP, aUser, Request.ClientName, Request.OSUser);
								return aResponse;
							}
						}
					}
					catch (Exception)
					{
						// Any exception during validation refuses the client as ConnectFailed and
						// logs the attempt.
						eReason = ConnectionRefusedReason.ConnectFailed;
						ConfigOpenSessionResponseMessage(ref aResponse, eReason);

						//Logging
						m_LoggingManager.LogClientConnectAttempt(Request.ClientType, null, theSession.SessionID, theSession.ClientIP, aUser, Request.ClientName, Request.OSUser);
						return aResponse;
					}

					//Check and see if we have to re-enable the user.
					if (!aUser.Enabled)
					{
						// A disabled user reaching this point has a lockout older than
						// LockoutPeriod, since both other disabled cases returned earlier; the
						// account is re-enabled and saved.
						aUser.Enabled = true;
						m_DataManager.UpdateRecord(aUser, ServerConstants.c_BuiltInHLUser);
					}

					//Clear out the failed logins for this user (if any).
					lock(this.m_UserIDToLoginAttempts)
					{
						// A successful login clears the failure history, so later failures count
						// from zero.
						if (this.m_UserIDToLoginAttempts.ContainsKey(aUser.ID))
						{
							List<DateTime> attempts = this.m_UserIDToLoginAttempts[aUser.ID];
							attempts.Clear();
							this.m_UserIDToLoginAttempts.Remove(aUser.ID);
						}
					}

					//Check and see if we need to create the session timer
					if (this.m_ServerProperties.EnableTimeout)
					{
						// A timer is armed only when timeouts are enabled, the user is listed in
						// TimeoutUserIDs and the period is positive.
						if (this.m_ServerProperties.TimeoutUserIDs.Contains(aUser.ID))
						{
							if (m_ServerProperties.TimeoutPeriod > 0)
							{
								this.TurnOnSessionTimeout(theSession);
							}
						}
					}

					//Log Client connection.
					if (this.m_LoggingManager != null)
					{
						this.m_LoggingManager.LogClientConnect(nClientType, null, theSession.SessionID, theSession.ClientIP, theSession.User, theSession.ClientHostname, Request.OSUser);

                        this.m_LoggingManager.AddDefaultSubscription(theSession.SessionID);
					}

					//Update the response message.
					this.ConfigOpenSessionResponseMessage(ref aResponse, eReason);
				}
				catch (Exception ex)
				{
					// Exceptions outside the validation block are reported, and the response is
					// returned in whatever state it had reached.
					ExceptionManager.HandleServerException(this.m_EventLogSourceName, ex);
				}

				//Return the response.
				return aResponse;
			}
		}
		/// <summary>
		/// Logs the disconnect; a null session returns without logging.
		/// </summary>
		public void CloseSessionRequest(BPAManagementServerSession theSession)
		{
			//Debugging
			WCFDebuggingFunnel(theSession);
						
			if (theSession == null)
				return;

			try
			{
				//Log client disconnection.
				if (this.m_LoggingManager != null)
					this.m_LoggingManager.LogClientDisconnect(theSession.ClientType, theSession.Agent, theSession.SessionID, theSession.ClientIP, theSession.User, theSession.ClientHostname, "");
			}
			catch (Exception ex)
			{
				//Handle exceptions.
				ExceptionManager.HandleServerException(this.m_EventLogSourceName, ex);
			}
		}

		/// <summary>
		/// Returns false when another credential with a different ID has an identical Name under
		/// case-sensitive Equals. A credential with the same ID is skipped, so saving an existing
		/// credential under its own name passes. Any exception also returns false.
		/// </summary>
		private bool isCredentialUnique(CredentialConstruct credential)
		{
			try
			{
				ConstructCollection list = m_DataManager.GetAllCredentialConstructs();

				for (int i = 0; i < list.Count; i++)
				{
					CredentialConstruct aCredential = (CredentialConstruct)list[i];
					if (!aCredential.ID.Equals(credential.ID))
						if (aCredential.Name.Equals(credential.Name))
							return false;
				}
			}
			catch (Exception ex)
			{
				ExceptionManager.HandleServerException(this.m_EventLogSourceName, ex);
				return false;
			}

			//No duplicates found
			return true;
		}

		/// <summary>
		/// Applies the same rule as isCredentialUnique to vault connections: a different ID with an
		/// equal Name, or any exception, returns false.
		/// </summary>
		private bool IsVaultConnectionUnique(VaultConnectionConstruct vaultConnection)
		{
			try
			{
				ConstructCollection list = m_DataManager.GetAllVaultConnectionConstructs();

				for (int i = 0; i < list.Count; i++)
				{
					VaultConnectionConstruct vaultConn= (VaultConnectionConstruct)list[i];
					if (!vaultConn.ID.Equals(vaultConnection.ID))
						if (vaultConn.Name.Equals(vaultConnection.Name))
							return false;
				}
			}
			catch (Exception ex)
			{
				ExceptionManager.HandleServerException(this.m_EventLogSourceName, ex);
				return false;
			}

			//No duplicates found
			return true;
		}
	}
}
