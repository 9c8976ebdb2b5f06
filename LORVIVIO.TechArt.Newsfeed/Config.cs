/*
 * Exposes one shared configuration instance, plus its project and that project's default branch,
 * as static fields.
 */
using LORVIVIO.Base.Configuration;

namespace LORVIVIO.TechArt.Newsfeed
{
    class Config
    {
        public static IConfig g_Config = ConfigFactory.CreateConfig();
        public static IBranch branch = g_Config.Project.DefaultBranch;
        public static IProject targetProject = g_Config.Project;
    }
}
