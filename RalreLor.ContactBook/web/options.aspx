<%@ Page Language="C#" Inherits="RalreLor.ContactBook.OptionsPage" %>
<html>
<head><meta http-equiv="Content-Type" content="text/html; charset=utf-8" /><title>我的通讯簿 - 系统选项</title></head>
<body>
<form runat="server">
<h2>系统选项</h2>
<p><a href="default.aspx">返回通讯簿</a> | <a href="UserAdminPage.aspx">用户管理</a></p>
<p>最大用户数: <asp:TextBox ID="tbMaxUsers" runat="server" /></p>
<p>每个用户的最大条目数: <asp:TextBox ID="tbMaxItems" runat="server" /></p>
<p>每个条目的最大照片数: <asp:TextBox ID="tbMaxPhotos" runat="server" /></p>
<p><asp:CheckBox ID="cbAllowUserLogon" runat="server" Text="允许普通用户登录" /></p>
<p><asp:CheckBox ID="cbAllowRegistration" runat="server" Text="允许用户注册" /></p>
<p><asp:CheckBox ID="cbEnableRegisteredUser" runat="server" Text="自动开通注册用户" /></p>
<p><asp:CheckBox ID="cbEmailNotification" runat="server" Text="用邮件通知注册信息" /></p>
<p><asp:CheckBox ID="cbSMTPAdminOnly" runat="server" Text="仅管理员可发送邮件" /></p>
<p>SMTP 服务器(地址:端口): <asp:TextBox ID="tbSMTPAddress" runat="server" /></p>
<p>SMTP 用户名: <asp:TextBox ID="tbSMTPUsername" runat="server" /></p>
<p>SMTP 密码: <asp:TextBox ID="tbSMTPPassword" runat="server" /></p>
<p><asp:CheckBox ID="cbAllowPublic" runat="server" Text="允许公开访问" />
公开帐号: <asp:TextBox ID="tbPublicAccount" runat="server" /></p>
<p><asp:Button ID="btnSave" runat="server" Text="保存" /></p>
<p><asp:Label ID="lblMessage" runat="server" /></p>
<p><asp:Button ID="btnCheckUpdate" runat="server" Text="检查更新" /></p>
<asp:Label ID="lblUpdateMessage" runat="server" />
</form>
</body>
</html>
