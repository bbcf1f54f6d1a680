<%@ Page Language="C#" Inherits="RalreLor.ContactBook.LoginPage" %>
<html>
<head><meta http-equiv="Content-Type" content="text/html; charset=utf-8" /><title>我的通讯簿 - 登录</title></head>
<body>
<form runat="server">
<h2>我的通讯簿</h2>
<p>登录名: <asp:TextBox ID="tbUsername" runat="server" /></p>
<p>密　码: <asp:TextBox ID="tbPassword" runat="server" TextMode="Password" />
<asp:Image ID="iconExclaimation" runat="server" ImageUrl="images/exclamation.gif" Width="16" Height="16" Visible="false" /></p>
<p><asp:ImageButton ID="btnLogon" runat="server" ImageUrl="images/login_button.gif" AlternateText="登录" Width="80" Height="24" />
<asp:ImageButton ID="btnRegister" runat="server" ImageUrl="images/register_button.gif" AlternateText="注册" ToolTip="注册新用户" Width="80" Height="24" /></p>
</form>
</body>
</html>
