using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Common
{
    /// <summary>
    /// Helpers for folder ACLs and for checking administrator membership.
    /// </summary>
    public class PermissionHelper
    {
        /// <summary>
        /// 对指定路径的文件夹开启指定NTFS权限
        /// </summary>
        /// <param name="user">指定的User</param>
        /// <param name="folder">指定的文件夹</param>
        /// <returns>操作成功返回true；否则返回false</returns>
        public static bool SetAccess(string user, string folder)
        {
            //1、设置 NTFS 权限规则。
            FileSystemRights rights = FileSystemRights.FullControl;
            // This rule covers the folder itself only. The inheritable rule below covers its
            // contents.
            FileSystemAccessRule accessRule = new FileSystemAccessRule(
               user, //用户名
               rights, //NTFS权限
               InheritanceFlags.None, //继承标记
               PropagationFlags.NoPropagateInherit, //传播继承标记
               AccessControlType.Allow); //允许访问

            //2、获取文件夹的 DirectorySecurity 对象。
            DirectoryInfo dir = new DirectoryInfo(folder);
            DirectorySecurity security = dir.GetAccessControl(AccessControlSections.Access);

            //3、设置 DirectorySecurity 对象的 NTFS 权限。
            //设置该文件夹的 NTFS 访问权限
            bool isModified;
            // Set replaces this user's existing Allow rules on the folder with this one.
            security.ModifyAccessRule(
               AccessControlModification.Set,
               accessRule,
               out isModified);

            //如果操作失败则返回 false，否则继续。
            if (isModified == false)
                return false;

            //如果子文件夹和文件的权限默认保持和根文件夹权限相同，则继续设置子文件夹和文件权限，否则退出方法，返回操作结果
            InheritanceFlags inherits = InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit;

            // InheritOnly with container and object inheritance applies to subfolders and files
            // but not the folder itself. Together with the first rule, this grants full control
            // over the whole tree.
            accessRule = new FileSystemAccessRule(user,
                rights,
                inherits,
                PropagationFlags.InheritOnly,
                AccessControlType.Allow);

            security.ModifyAccessRule(
                AccessControlModification.Add,
                accessRule,
                out isModified);


            //如果操作失败则返回 false，否则继续。
            if (isModified == false)
                return false;

            //4、设置 DirectorySecurity 对象。
            dir.SetAccessControl(security);
            //5、返回操作结果。
            return true;
        }

        /// <summary>
        /// 检查指定目录的NTFS权限 
        /// </summary>
        /// <param name="dirPath">指定目录路径</param> 
        /// <param name="accessType">要判断的权限</param> 
        /// <returns>具有返回true，否则false</returns> 
        public static bool CheckFolderPermissions(string dirPath, FileSystemRights accessType)
        {
            bool hasRight = false;
            try
            {
                WindowsIdentity identity = WindowsIdentity.GetCurrent();
                FileSystemRights granted = 0;
                // Explicit and inherited rules are both checked, in the folder's order, as Windows
                // does. Only rules for the current user or one of their groups count, and not those
                // for the folder's contents only; a Deny rule refuses a right not granted before it.
                foreach (FileSystemAccessRule rule in Directory.GetAccessControl(dirPath).GetAccessRules(true, true, typeof(SecurityIdentifier)))
                {
                    if (!rule.IdentityReference.Equals(identity.User) && !identity.Groups.Contains(rule.IdentityReference)
                        || (rule.PropagationFlags & PropagationFlags.InheritOnly) != 0)
                        continue;
                    if (rule.AccessControlType == AccessControlType.Deny && (rule.FileSystemRights & accessType & ~granted) != 0)
                        break;
                    if (rule.AccessControlType == AccessControlType.Allow)
                        granted |= rule.FileSystemRights;
                }
                // Every requested right must be granted. For example, asking for FullControl does
                // not match a rule that grants only Read.
                hasRight = (granted & accessType) == accessType;
            }
            catch
            {
                // Any failure, such as a missing folder or denied access, is reported as no right.
                hasRight = false;
            }
            return hasRight;
        }

        /// <summary>
        /// 判断当前用户是否拥有管理员权限
        /// </summary>
        /// <returns></returns>
        public static bool IsAdministrator()
        {
            try
            {
                WindowsIdentity identity = WindowsIdentity.GetCurrent();
                WindowsPrincipal principal = new WindowsPrincipal(identity);
                // Under UAC this checks the current token, so an administrator running without
                // elevation gets false.
                return principal.IsInRole(WindowsBuiltInRole.Administrator);
            }
            catch
            {
                return false;
            }
        }
    }
}
