<%@ Page Language="C#" Inherits="RalreLor.ContactBook.EmailPage" ValidateRequest="false" %>
<html>
<head><meta http-equiv="Content-Type" content="text/html; charset=utf-8" /><title>我的通讯簿 - 发送邮件</title></head>
<body>
<form runat="server" enctype="multipart/form-data">
<h2>发送邮件</h2>
<p><a href="default.aspx">返回通讯簿</a></p>
<p>收件人: <asp:TextBox ID="tbTo" runat="server" /></p>
<p>发件人: <asp:TextBox ID="tbFromName" runat="server" /> &lt;<asp:TextBox ID="tbFrom" runat="server" />&gt;</p>
<p>主题: <asp:TextBox ID="tbSubject" runat="server" /></p>
<p><asp:TextBox ID="tbBody" runat="server" TextMode="MultiLine" Rows="10" Columns="60" /></p>
<p><asp:CheckBox ID="cbHtmlFormat" runat="server" Text="HTML 格式" /></p>
<p>附件: <input type="file" name="attachment" /></p>
<p><asp:Button ID="btnSend" runat="server" Text="发送" /></p>
<p><asp:Label ID="lblMessage" runat="server" /></p>
</form>
</body>
</html>
