<%@ Page Language="C#" Inherits="Forms_Widgets" %>
