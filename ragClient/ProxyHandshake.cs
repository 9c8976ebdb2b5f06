using System;
using System.Collections.Generic;
using System.Net.Sockets;

using ragCore;
using LORVIVIO.Base.Logging;

namespace ragClient
{
    public class ProxyHandshake
    {
        #region Constants
        public const float RAG_VERSION = 2.0f;
        #endregion

        #region Public Types
        public class HandshakeResult
        {
            public List<TcpListener> ReservedSockets;
            public uint MasterIndex;
            public PipeID PipeNameBank;
            public PipeID PipeNameOutput;
            public PipeID PipeNameEvents;
            public string VisibleName;
            public string Guid;
            public string ExePath;
            public string ExeName;
            public string Args;
            public bool ShouldStart;
            public bool IsStarted;
            public bool IsStopped;
            public string Path;
            public string PlatformString;
            public int PortNumber;
            public string BuildConfigString;
        }

        public enum EnumPacketType
        {
            HANDSHAKE = 0,
            NUM_APPS = 1,
            APP_NAME = 2,
            APP_VISIBLE_NAME = 3,
            APP_ARGS = 4,
            PIPE_NAME_BANK = 5,
            PIPE_NAME_OUTPUT = 6,
            PIPE_NAME_EVENTS = 7,
            END_OUTPUT = 8,
            WINDOW_HANDLE = 9,
            PLATFORM_INFO = 10,
            PS3_TARGET_ADDRESS = 11,
            BUILD_CONFIG = 12,
        }
        #endregion

        #region Static Methods
        public static bool DoHandshake( INamedPipe pipe, ILog log, out bool timedOut, ref HandshakeResult result )
        {
            RemotePacket packet = new RemotePacket( pipe );

            timedOut = false;
            int retryIterations = 40;

            // Retrieve the handshake info from the client application.
            bool receiving = true;
            while ( receiving )
            {
                if ( !pipe.HasData() )
                {
                    retryIterations--;
                    if ( retryIterations == 0 )
                    {
                        timedOut = true;
                        return false;
                    }

                    System.Threading.Thread.Sleep( 100 );
                }
                else
                {
                    retryIterations = 40;

                    while ( pipe.HasData() )
                    {
                        // Read the packet that just came in.
                        packet.ReceiveHeader( pipe );
                        if ( packet.Length > 0 )
                        {
                            packet.ReceiveStorage( pipe );
                        }

                        EnumPacketType type = (EnumPacketType)(packet.Command);
                        if ( type == EnumPacketType.END_OUTPUT )
                        {
                            return true;
                        }
                        else
                        {
                            if ( !ReadPacket( packet, log, ref result ) )
                            {
                                return false;
                            }
                        }
                    }
                }
            }

            return true;
        }

        public static bool ReadPacket( RemotePacket packet, ILog log, ref HandshakeResult result )
        {
            bool success = true;
            EnumPacketType type = (EnumPacketType)( packet.Command );
            if ( type == EnumPacketType.HANDSHAKE )
            {
                log.Message( "Received initial handshake packet." );

                packet.Begin();
                float clientVersion;
                clientVersion = packet.Read_float();
                packet.End();

                log.Message( "RAG Version: {0}", clientVersion );

                if ( clientVersion != RAG_VERSION )
                {
                    string message;
                    if ( clientVersion == 0 )
                    {
                        message = "Rag and Rage bank code are out of sync.  Need " + RAG_VERSION + " from Bank.\n\nPlease update your bank code.";
                    }
                    else
                    {
                        message = "Rag and Rage bank code are out of sync.  Expected " + RAG_VERSION + " but received " + clientVersion + "from Bank.\n\nPlease update " + ( RAG_VERSION < clientVersion ? "Rag." : "your bank code." );
                    }

                    log.Error( message );

                    return false;
                }
            }
            else if ( type == EnumPacketType.NUM_APPS )
            {
                log.Message( "Received number of applications packet." );

                packet.Begin();
                uint numApps = packet.Read_u32();
                result.MasterIndex = packet.Read_u32();
                packet.End();

                log.Message( "Num Apps: {0}", numApps );

#if DEBUG
                System.Diagnostics.Debug.Assert( result.MasterIndex == 0, "m_MasterIndex < numApps" );
                System.Diagnostics.Debug.Assert( result.MasterIndex < numApps, "m_MasterIndex < numApps" );
#endif // DEBUG

                INamedPipe basePipe = packet.Pipe;
                if ( basePipe is NamedPipeSocket )
                {
                    NamedPipeSocket netPipe = basePipe as NamedPipeSocket;

                    // Store the IP address for debugging finalization
                    Sensor.MainApplicationIpAddress = netPipe.GetRemoteIpAddress();
                }
            }
            else if ( type == EnumPacketType.APP_NAME )
            {
                log.Message( "Received application name packet." );

                packet.Begin();
                uint index = packet.Read_u32();
                string nameString;
                nameString = packet.Read_const_char();
                result.Path += nameString;
                packet.End();

                log.Message( "App{0} Name: {1}", index, nameString );
            }
            else if ( type == EnumPacketType.APP_VISIBLE_NAME )
            {
                log.Message( "Received visible application name packet." );

                packet.Begin();
                uint index = packet.Read_u32();
                string nameString;
                nameString = packet.Read_const_char();
                result.VisibleName += nameString;
                packet.End();

                log.Message( "Visible App{0} Name: {1}", index, nameString );
            }
            else if ( type == EnumPacketType.APP_ARGS )
            {
                log.Message( "Received application arguments packet." );

                packet.Begin();
                uint index = packet.Read_u32();
                string argString;
                argString = packet.Read_const_char();
                result.Args += argString;
                packet.End();
                log.Message( "App{0} Args: {1}", index, argString );
            }
            else if ( type == EnumPacketType.PIPE_NAME_BANK )
            {
                log.Message( "Received bank pipe name packet." );

                packet.Begin();
                uint index = packet.Read_u32();
                string argString;
                argString = packet.Read_const_char();

                result.PipeNameBank.AddString( argString );

                packet.End();
                log.Message( "Bank pipe {0}: {1}", index, argString );
            }
            else if ( type == EnumPacketType.PIPE_NAME_OUTPUT )
            {
                log.Message( "Received output pipe name packet." );
                
                packet.Begin();
                uint index = packet.Read_u32();
                string argString;
                argString = packet.Read_const_char();

                result.PipeNameOutput.AddString( argString );

                packet.End();
                log.Message( "Output pipe {0}: {1}", index, argString );
            }
            else if ( type == EnumPacketType.PIPE_NAME_EVENTS )
            {
                log.Message( "Received events pipe name packet." );

                packet.Begin();
                uint index = packet.Read_u32();
                string argString;
                argString = packet.Read_const_char();

                result.PipeNameEvents.AddString( argString );

                packet.End();
                log.Message( "Event pipe {0}: {1}", index, argString );
            }
            else if ( type == EnumPacketType.PLATFORM_INFO )
            {
                log.Message( "Received platform info packet." );

                packet.Begin();
                uint index = packet.Read_u32();
                result.PlatformString = packet.Read_const_char();

                packet.End();
                log.Message( "Platform name {0}: {1}", index, result.PlatformString );
            }
            else if ( type == EnumPacketType.PS3_TARGET_ADDRESS )
            {
                log.Message( "Received ps3 target address packet." );

                packet.Begin();
                uint index = packet.Read_u32();
                string platformString;
                platformString = packet.Read_const_char();

                Sensor.PS3TargetIpAddress = platformString;

                packet.End();
                log.Message( "PS3 target ip {0}: {1}", index, platformString );
            }
            else if ( type == EnumPacketType.BUILD_CONFIG )
            {
                log.Message( "Received build config packet." );

                packet.Begin();
                uint index = packet.Read_u32();
                result.BuildConfigString = packet.Read_const_char();

                packet.End();
                log.Message( "Build Config {0}: {1}", index, result.BuildConfigString );
            }
            else
            {
                success = false;
            }

            return success;
        }
        #endregion
    }
}
