using System;
using System.Collections.Generic;
using GARSALIA.Enterprise.Models;

namespace GARSALIA.Enterprise
{
    /// <summary>
    /// The abstracted interface for 1 way messages sent to Robotic Automation.
    /// </summary>
    public interface IConnectToRoboticAutomation
    {
        #region Callbacks
        /// <summary>
        /// Event that indicates our connection status should change.
        /// </summary>
        event EventHandler<RoboticAutomationConnectStatus> RemoteAutomationConnectionStatusChanged;

        /// <summary>
        /// Callback to send the connection status changed event.
        /// </summary>
        /// <param name="connectStatus">Are we connected, or should we disconnect?</param>
        void SendConnectionStatusChangedEvent(RoboticAutomationConnectStatus connectStatus);

        /// <summary>
        /// Callback to connect to Robotic Automation.
        /// </summary>
        /// <returns>Whether we successfully connected or not.</returns>
        bool Connect(EventArgs args);

        /// <summary>
        /// Callback to shutdown Robotic Automation
        /// </summary>
        void Shutdown();

        /// <summary>
        /// When we hit the OnLoadFinished event in the UI, we should notify the robot so it can start computation.
        /// </summary>
        /// <param name="loadSuccessful">Did we successfully load?</param>
        void SetLoadFinished(bool loadSuccessful);

        /// <summary>
        /// When we hit the OnComputationFinished event in the computation model, we should notify the robot to send stored metrology lines.
        /// </summary>
        /// <param name="computeSuccessful">Did we successfully compute?</param>
        void SetComputationComplete(bool computeSuccessful);
        #endregion

        #region One Way FROM Robot
        /// <summary>
        /// Event to clean up our open state.
        /// </summary>
        event EventHandler OnCleanUp;

        /// <summary>
        /// Behavior on event of exiting.
        /// </summary>
        event EventHandler OnExit;

        /// <summary>
        /// Behavior to run on a load request from the robot.
        /// </summary>
        event EventHandler OnLoadRequest;

        /// <summary>
        /// Behavior to run when we successfully or unsuccessfully held a load request.
        /// </summary>
        event EventHandler OnLoadFinished;

        /// <summary>
        /// Behavior to project added.
        /// </summary>
        event EventHandler OnProjectAdded;

        /// <summary>
        /// Behavior to project request.
        /// </summary>
        event EventHandler OnFeaturesRequest;

        /// <summary>
        /// Behavior run when we recieved measurement lines from the robot.
        /// </summary>
        event EventHandler OnMeasurementLinesReceived;

        /// <summary>
        /// Behavior run when the robot has started scanning.
        /// </summary>
        event EventHandler OnScanStarted;

        /// <summary>
        /// Behavior run when the robot has finished scanning.
        /// </summary>
        event EventHandler OnScanCompleted;

        /// <summary>
        /// Behavior run when the transform of a feature is changed.
        /// </summary>
        event EventHandler OnTransformUpdated;

        /// <summary>
        /// Behavior run when the program has completed.
        /// </summary>
        event EventHandler OnProgramFinished;

        /// <summary>
        /// Callback when we have computed all of our masks.
        /// </summary>
        /// <param name="featureData">Global tool features.</param>
        void SendFeatures(List<RoboticAutomationEnterpriseFeature> featureData);
        #endregion
    }

    /// <summary>
    /// Convenience for what our current connection status is.
    /// </summary>
    public enum RoboticAutomationConnectStatus
    {
        // We can listen to this event when we set connection status, then we can go through the disconnect functions
        Disconnected,

        Connected,
    }
}
