<%@ Page Language="C#" Inherits="RalreLor.ContactBook.RegisterPage" %>
<html>
<head><meta http-equiv="Content-Type" content="text/html; charset=utf-8" /><title>我的通讯簿 - 用户注册</title></head>
<body>
<form runat="server">
<h2>用户注册</h2>
<p>姓名: <asp:TextBox ID="tbName" runat="server" /></p>
<p>电子邮箱: <asp:TextBox ID="tbEmail" runat="server" /></p>
<p>登录名: <asp:TextBox ID="tbUsername" runat="server" /></p>
<p>密码: <asp:TextBox ID="tbPassword" runat="server" TextMode="Password" /></p>
<p>确认密码: <asp:TextBox ID="tbPasswordAgain" runat="server" TextMode="Password" /></p>
<p><asp:Button ID="btnRegister" runat="server" Text="注册" />
<asp:Button ID="btnBack" runat="server" Text="返回" /></p>
<p><asp:Label ID="lblMessage" runat="server" /></p>
</form>
</body>
</html>
