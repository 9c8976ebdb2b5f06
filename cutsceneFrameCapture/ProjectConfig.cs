/*
 * Loads the tool configuration once into static fields; init must run before anything reads
 * g_Config, such as ArgsManager when it builds the args.txt path.
 */
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Configuration;
using LORVIVIO.Base.Logging.Universal;


namespace cutsceneFrameCapture
{
    public class ProjectConfig
    {
        public static IConfig g_Config;
        public static IBranch branch;
        public static IProject targetProject;
        public static IUniversalLog g_log;
        public static void init()
        {
            
            g_Config = ConfigFactory.CreateConfig();
            branch = g_Config.Project.DefaultBranch;
            targetProject = g_Config.Project;
            
        }

        

        
    }

    
}
