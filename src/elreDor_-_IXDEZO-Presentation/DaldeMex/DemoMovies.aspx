<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="DemoMovies.aspx.cs" Inherits="DaldeMex.DemoMovies" EnableEventValidation="false" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>IXDEZO Demo Movies</title>
</head>
<body>
    <form id="form1" runat="server">
        <h1><asp:Label ID="Label2" runat="server" Text="Demo Movies" /></h1>
        <asp:SqlDataSource ID="SqlDataSource1" runat="server"
            ConnectionString="<%$ ConnectionStrings:IXDEZO_Content %>"
            ProviderName="<%$ ConnectionStrings:IXDEZO_Content.ProviderName %>" />
        <asp:DataList ID="ThumbnailList" runat="server" DataSourceID="SqlDataSource1" RepeatDirection="Horizontal">
            <ItemTemplate>
                <asp:ImageButton ID="ThumbNail1" runat="server" OnClick="ThumbNail_Click"
                    ImageUrl='<%# "~/MultiMediaHandler.ashx?MediaFileName=" + Eval("MediaFileName") + "&IsThumbnail=true" %>'
                    CommandArgument='<%# Eval("MediaFileName") + "&" + Eval("LongDescription") %>' />
                <br /><%# Eval("ShortDescription") %>
            </ItemTemplate>
        </asp:DataList>
        <asp:PlaceHolder ID="PlaceHolderVideo" runat="server" Visible="false">
            <video id="VideoPlayer" runat="server" controls="controls" autoplay="autoplay"></video>
        </asp:PlaceHolder>
        <p><asp:Label ID="LongDesc" runat="server" /></p>
    </form>
</body>
</html>
