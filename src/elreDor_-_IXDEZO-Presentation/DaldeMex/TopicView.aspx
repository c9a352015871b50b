<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="TopicView.aspx.cs" Inherits="DaldeMex.TopicView" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>IXDEZO Topic</title>
</head>
<body>
    <form id="form1" runat="server">
        <asp:SqlDataSource ID="SqlDataSource1" runat="server"
            ConnectionString="<%$ ConnectionStrings:IXDEZO_Content %>"
            ProviderName="<%$ ConnectionStrings:IXDEZO_Content.ProviderName %>"
            SelectCommand="SELECT Title, Bullets, MediaFileName FROM Steps WHERE TopicID = @ID ORDER BY StepNumber">
            <SelectParameters>
                <asp:QueryStringParameter Name="ID" QueryStringField="ID" />
            </SelectParameters>
        </asp:SqlDataSource>
        <asp:FormView ID="FormView1" runat="server" DataSourceID="SqlDataSource1" AllowPaging="true">
            <ItemTemplate>
                <h2><%# Eval("Title") %></h2>
                <%# GenerateBulletList(Eval("Bullets")) %>
                <asp:Image ID="ImageMain" runat="server"
                    ImageUrl='<%# "~/MultiMediaHandler.ashx?MediaFileName=" + Eval("MediaFileName") + "&IsThumbnail=" + IsAnMovieFile(Eval("MediaFileName")) %>' />
                <asp:PlaceHolder ID="PlaceHolderVideo" runat="server" Visible="false">
                    <video id="VideoPlayer" runat="server" controls="controls"></video>
                </asp:PlaceHolder>
                <asp:ImageButton ID="ThumbNail" runat="server" OnClick="ThumbNail_Click" CommandArgument='<%# Eval("MediaFileName") %>'
                    ImageUrl='<%# "~/MultiMediaHandler.ashx?IsThumbnail=true&MediaFileName=" + Eval("MediaFileName") %>' />
            </ItemTemplate>
            <PagerTemplate>
                <asp:ImageButton ID="PreviousButton" runat="server" CommandName="Page" CommandArgument="Prev" ImageUrl='<%# GetPreviousBtnIcon() %>' />
                <asp:ImageButton ID="NextButton" runat="server" CommandName="Page" CommandArgument="Next" ImageUrl='<%# GetNextBtnIcon() %>' />
            </PagerTemplate>
        </asp:FormView>
    </form>
</body>
</html>
