/*
 * Marked RunInstaller(true) so installation tools find it. Its settings come from
 * InitializeComponent in the designer part.
 */
using System.ComponentModel;
using System.Configuration.Install;


namespace WormholeIndexService
{
    [RunInstaller(true)]
    public partial class ProjectInstaller : Installer
    {
        /// <summary>
        /// ÕýÈ·µÄInstallerÀàÐèÒªÊµÏÖÏÂÁÐÒ»¶Î´úÂë
        /// </summary>
        public ProjectInstaller()
        {
            InitializeComponent();
        }
    }
}
