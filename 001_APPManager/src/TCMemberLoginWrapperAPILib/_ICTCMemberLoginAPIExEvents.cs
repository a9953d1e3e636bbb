/*
 * Declares the delegate signatures through which a COM object's event interface calls back into
 * managed code. Each one is marked for type equivalence, so matching declarations in other
 * assemblies count as one type. Warning 1591 (no XML doc comment on a public member) is switched
 * off here and restored at the end.
 */
#pragma warning disable 1591

namespace TCMemberLoginWrapperAPILib {
    
    
    /// <summary>
    /// The message string arrives as a COM BSTR and is converted to a managed string, while both
    /// ints pass by value.
    /// </summary>
    [System.Runtime.InteropServices.TypeIdentifierAttribute("51e50f91-e94b-4ae8-983b-aa617e246ccf", "TCMemberLoginWrapperAPILib._ICTCMemberLoginAPIExEvents_OnCommandMsgEventHandler")]
    public delegate void _ICTCMemberLoginAPIExEvents_OnCommandMsgEventHandler(int nMsgType, int nMsgCode, [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string strMsgString) ;
    
    /// <summary>
    /// The scope GUID and name in TypeIdentifier together form the equivalence key, so both must
    /// match the COM type library exactly.
    /// </summary>
    [System.Runtime.InteropServices.TypeIdentifierAttribute("51e50f91-e94b-4ae8-983b-aa617e246ccf", "TCMemberLoginWrapperAPILib._ICTCMemberLoginAPIExEvents_OnMemberStatusEventHandler")]
    public delegate void _ICTCMemberLoginAPIExEvents_OnMemberStatusEventHandler([System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string MemberID, int Status) ;
    
    /// <summary>
    /// Every parameter is marked In, yet pvParam is passed by ref and marshaled as a VARIANT, so
    /// the handler receives whatever value the VARIANT holds, boxed as object.
    /// </summary>
    [System.Runtime.InteropServices.TypeIdentifierAttribute("51e50f91-e94b-4ae8-983b-aa617e246ccf", "TCMemberLoginWrapperAPILib._ICTCMemberLoginAPIExEvents_OnSetTopicEventHandler")]
    public delegate void _ICTCMemberLoginAPIExEvents_OnSetTopicEventHandler([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string strTopic, [System.Runtime.InteropServices.InAttribute()] int lParam, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string strParam, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)] ref object pvParam) ;
}

#pragma warning restore 1591
