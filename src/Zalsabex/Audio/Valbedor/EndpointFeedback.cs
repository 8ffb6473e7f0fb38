namespace Zalsabex.Audio.Valbedor
{
    /// <summary>
    /// Represents feedback sent from a client up to the server.  The information
    /// sent back is somewhat dependent on the streaming format, but details may vary.
    /// </summary>
    public class EndpointFeedback
    {
        /// <summary>
        /// Time carries a sample number, Echo is Arbitrary data sent back to
        /// test connectivity
        /// </summary>
        public readonly EndpointFeedbackType FeedbackType;

        /// <summary>
        /// sample number for time transmission
        /// </summary>
        public readonly long Sample;

        /// <summary>
        /// data sent back to us for Echo
        /// </summary>
        public readonly string EchoData;

        /// <summary>
        /// time to start playback
        /// </summary>
        public readonly long StartTime;

        /// <summary>
        /// skew correction port
        /// </summary>
        public readonly int Port;

        /// <summary>
        /// Private, so instances come only from the factories below. Each factory fills the fields
        /// its feedback type uses and leaves the rest at 0 or null.
        /// </summary>
        private EndpointFeedback(EndpointFeedbackType type, long sample, string echodata, long starttime, int port)
        {
            this.FeedbackType = type;
            this.Sample = sample;
            this.EchoData = echodata;
            this.StartTime = starttime;
            this.Port = port;
        }

        /// <summary>
        /// Generate a time feedback packet, for use when remote clocks are needed
        /// </summary>
        /// <param name="s">sample number</param>
        /// <returns>Time info for server</returns>
        public static EndpointFeedback Time(long s)
        {
            // Only Sample is meaningful for Time. StartTime and Port stay 0, and EchoData stays
            // null.
            return new EndpointFeedback(EndpointFeedbackType.Time, s, null, 0, 0);
        }

        /// <summary>
        /// Generate an echo feedback packet
        /// </summary>
        /// <param name="data">data to echo back to server</param>
        /// <returns>Echo packet</returns>
        public static EndpointFeedback Echo(string data)
        {
            return new EndpointFeedback(EndpointFeedbackType.Echo, 0, data, 0, 0);
        }

        /// <summary>
        /// Used at transfer startup
        /// </summary>
        public static EndpointFeedback StartSendingData()
        {
            return new EndpointFeedback(EndpointFeedbackType.StartSendingData, 0, null, 0, 0);
        }

        /// <summary>
        /// Used to indicate a skew adjustment port, and signal a transfer is beginning sending data
        /// </summary>
        public static EndpointFeedback StartSendingData(int port)
        {
            // The parameterless overload leaves Port at 0, so a port of 0 means none was given.
            return new EndpointFeedback(EndpointFeedbackType.StartSendingData, 0, null, 0, port);
        }

        /// <summary>
        /// Used to indicate the end of all playback
        /// </summary>
        public static EndpointFeedback Done()
        {
            return new EndpointFeedback(EndpointFeedbackType.Done, 0, null, 0, 0);
        }

        /// <summary>
        /// Used to indicate a time to play if slaved to a shared clock
        /// </summary>
        public static EndpointFeedback StartPlayback(long starttime)
        {
            return new EndpointFeedback(EndpointFeedbackType.StartPlayback, 0, null, starttime, 0);
        }

        /// <summary>
        /// Prints only the field that belongs to the feedback type. An enum value not listed here
        /// gives "Invalid".
        /// </summary>
        public override string ToString()
        {
            switch (FeedbackType)
            {
                case EndpointFeedbackType.Time:
                    return string.Format("Time({0})", Sample);
                case EndpointFeedbackType.Echo:
                    return string.Format("Echo({0})", EchoData);
                case EndpointFeedbackType.StartSendingData:
                    return string.Format("StartSendingData({0})", Port);
                case EndpointFeedbackType.StartPlayback:
                    return string.Format("StartPlayback({0})", StartTime);
                case EndpointFeedbackType.Done:
                    return "Done";
                default:
                    return "Invalid";
            }
        }
    }
}
