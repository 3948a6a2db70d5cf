/*
 * Describes for the .NET interop layer the COM contract of a single customer record held by an
 * external server, so managed code can fill in a customer's details and have the server store
 * them. No code runs here. The runtime turns each property access or method call into a call on
 * the COM object behind the GUID. On the way it converts strings to BSTRs, money to Currency,
 * flags to VARIANT_BOOL and codes to 16- or 32-bit integers. The interface has no InterfaceType
 * attribute, so it is dual, and early-bound calls go through vtable slots in the order the members
 * are declared.
 */
using System.Runtime.InteropServices;

namespace GcoAPIInterfaces
{
	/// <summary>
	/// COM interface for one customer record, embedded with dispatch IDs that must match the
	/// server's type library.
	/// </summary>
	[Guid("0AA5DC94-573F-402F-88F9-A1283C5DDD1C")]
	[ComImport]
	public interface _Cliente_1503003
	{
		//
		// Properties
		//
		Coneccao_1403001 Coneccao
		{
			// Write-only; the connection must be set before InserirNovo or Gravar touch the
			// database.
			[DispId(1745027145)]
			[param: In]
			[param: MarshalAs(UnmanagedType.Interface)]
			set;
		}

		//
		// Methods
		//
		[DispId(1610809419)]
		void Gravar([In][Out][Optional] ref bool pIgnoraPermissoes);

		/// <summary>
		/// Starts a new, unsaved customer record; the properties set afterwards are only stored
		/// when Gravar is called.
		/// </summary>
		[DispId(1610809421)]
		void InserirNovo();

		//
		// Properties
		//
		int CodigoCliente
		{
			// Declared as a 32-bit int, unlike the short codes below.
			[DispId(1745027142)]
			get;
			// The getter and setter share one dispatch ID. COM tells them apart by the invoke
			// kind, property get or property put. Every read-write property below repeats this
			// pairing.
			[DispId(1745027142)]
			[param: In]
			set;
		}

		/// <summary>
		/// Members are bound to vtable slots by their position in this declaration, not by name or
		/// dispatch ID. Moving Nome above CodigoCliente would send early-bound calls to the wrong
		/// server property.
		/// </summary>
		string Nome
		{
			// A BSTR carries its own length, so text with embedded null characters survives the
			// conversion. A null .NET string is sent as a null BSTR rather than as an empty one.
			[return: MarshalAs(UnmanagedType.BStr)]
			[DispId(1745027141)]
			get;
			// In on a by-value parameter matches the default direction, so the string is copied to
			// the server and nothing is copied back.
			[param: MarshalAs(UnmanagedType.BStr)]
			[param: In]
			[DispId(1745027141)]
			set;
		}

		string Morada
		{
			[return: MarshalAs(UnmanagedType.BStr)]
			[DispId(1745027140)]
			get;
			[param: MarshalAs(UnmanagedType.BStr)]
			[param: In]
			[DispId(1745027140)]
			set;
		}

		string Localidade
		{
			[return: MarshalAs(UnmanagedType.BStr)]
			[DispId(1745027139)]
			get;
			[param: MarshalAs(UnmanagedType.BStr)]
			[param: In]
			[DispId(1745027139)]
			set;
		}

		string CodigoPostal
		{
			[return: MarshalAs(UnmanagedType.BStr)]
			[DispId(1745027138)]
			get;
			[param: MarshalAs(UnmanagedType.BStr)]
			[param: In]
			[DispId(1745027138)]
			set;
		}

		/// <summary>
		/// Declared as short, so values above 32767 cannot be passed.
		/// </summary>
		short CodigoPais
		{
			[DispId(1745027137)]
			get;
			[DispId(1745027137)]
			[param: In]
			set;
		}

		/// <summary>
		/// This has the same 16-bit range as CodigoPais. In an unchecked context a cast such as
		/// (short)40000 wraps to -25536, and that wrapped value is what the server receives.
		/// </summary>
		short CodigoConcelho
		{
			[DispId(1745027136)]
			get;
			[DispId(1745027136)]
			[param: In]
			set;
		}

		string CodigoIdioma
		{
			[return: MarshalAs(UnmanagedType.BStr)]
			[DispId(1745027135)]
			get;
			[param: MarshalAs(UnmanagedType.BStr)]
			[param: In]
			[DispId(1745027135)]
			set;
		}

		string EMail
		{
			[return: MarshalAs(UnmanagedType.BStr)]
			[DispId(1745027134)]
			get;
			[param: MarshalAs(UnmanagedType.BStr)]
			[param: In]
			[DispId(1745027134)]
			set;
		}

		string Telefone
		{
			[return: MarshalAs(UnmanagedType.BStr)]
			[DispId(1745027133)]
			get;
			[param: MarshalAs(UnmanagedType.BStr)]
			[param: In]
			[DispId(1745027133)]
			set;
		}

		string Fax
		{
			[return: MarshalAs(UnmanagedType.BStr)]
			[DispId(1745027132)]
			get;
			[param: MarshalAs(UnmanagedType.BStr)]
			[param: In]
			[DispId(1745027132)]
			set;
		}

		string NumeroContribuinte
		{
			[return: MarshalAs(UnmanagedType.BStr)]
			[DispId(1745027131)]
			get;
			[param: MarshalAs(UnmanagedType.BStr)]
			[param: In]
			[DispId(1745027131)]
			set;
		}

		string CodigoGrupoCliente
		{
			[return: MarshalAs(UnmanagedType.BStr)]
			[DispId(1745027130)]
			get;
			[param: MarshalAs(UnmanagedType.BStr)]
			[param: In]
			[DispId(1745027130)]
			set;
		}

		string CodigoActividade
		{
			[return: MarshalAs(UnmanagedType.BStr)]
			[DispId(1745027129)]
			get;
			[param: MarshalAs(UnmanagedType.BStr)]
			[param: In]
			[DispId(1745027129)]
			set;
		}

		/// <summary>
		/// This is a short like the other branch-style codes, so callers holding a wider integer
		/// must range-check it before assigning.
		/// </summary>
		short CodigoDelegacao
		{
			[DispId(1745027128)]
			get;
			[DispId(1745027128)]
			[param: In]
			set;
		}

		string CodigoAreaComercial
		{
			[return: MarshalAs(UnmanagedType.BStr)]
			[DispId(1745027127)]
			get;
			[param: MarshalAs(UnmanagedType.BStr)]
			[param: In]
			[DispId(1745027127)]
			set;
		}

		string CodigoClassificacaoCliente
		{
			[return: MarshalAs(UnmanagedType.BStr)]
			[DispId(1745027126)]
			get;
			[param: MarshalAs(UnmanagedType.BStr)]
			[param: In]
			[DispId(1745027126)]
			set;
		}

		/// <summary>
		/// Booleans cross as VARIANT_BOOL, where true is -1 and false is 0. That is the interop
		/// default for bool in COM interface members.
		/// </summary>
		bool EPotencialCliente
		{
			[DispId(1745027125)]
			get;
			[DispId(1745027125)]
			[param: In]
			set;
		}

		/// <summary>
		/// SujeitoPassivoIva and ESujeitoPassivoIva are separate properties with different dispatch
		/// IDs.
		/// </summary>
		bool SujeitoPassivoIva
		{
			[DispId(1745027123)]
			get;
			[DispId(1745027123)]
			[param: In]
			set;
		}

		bool Inactivo
		{
			[DispId(1745027122)]
			get;
			[DispId(1745027122)]
			[param: In]
			set;
		}

		string Observacoes
		{
			[return: MarshalAs(UnmanagedType.BStr)]
			[DispId(1745027113)]
			get;
			[param: MarshalAs(UnmanagedType.BStr)]
			[param: In]
			[DispId(1745027113)]
			set;
		}

		string AnotacoesParaDocumentosVenda
		{
			[return: MarshalAs(UnmanagedType.BStr)]
			[DispId(1745027112)]
			get;
			[param: MarshalAs(UnmanagedType.BStr)]
			[param: In]
			[DispId(1745027112)]
			set;
		}

		short CodigoPrecario
		{
			[DispId(1745027110)]
			get;
			[DispId(1745027110)]
			[param: In]
			set;
		}

		string CodigoMoeda
		{
			[return: MarshalAs(UnmanagedType.BStr)]
			[DispId(1745027109)]
			get;
			[param: MarshalAs(UnmanagedType.BStr)]
			[param: In]
			[DispId(1745027109)]
			set;
		}

		string CodigoVendedor
		{
			[return: MarshalAs(UnmanagedType.BStr)]
			[DispId(1745027108)]
			get;
			[param: MarshalAs(UnmanagedType.BStr)]
			[param: In]
			[DispId(1745027108)]
			set;
		}

		/// <summary>
		/// Doubles pass as 8-byte IEEE values, so discounts are not scaled or rounded the way the
		/// Currency properties are.
		/// </summary>
		double DescontoCabecalhoFactura
		{
			[DispId(1745027107)]
			get;
			[DispId(1745027107)]
			[param: In]
			set;
		}

		double DescontoCabecalhoVendaDinheiro
		{
			[DispId(1745027106)]
			get;
			[DispId(1745027106)]
			[param: In]
			set;
		}

		string CodigoDescontoLinha
		{
			[return: MarshalAs(UnmanagedType.BStr)]
			[DispId(1745027105)]
			get;
			[param: MarshalAs(UnmanagedType.BStr)]
			[param: In]
			[DispId(1745027105)]
			set;
		}

		string CodigoCondicaoPagamento
		{
			[return: MarshalAs(UnmanagedType.BStr)]
			[DispId(1745027104)]
			get;
			[param: MarshalAs(UnmanagedType.BStr)]
			[param: In]
			[DispId(1745027104)]
			set;
		}

		string CodigoMeioExpedicao
		{
			[return: MarshalAs(UnmanagedType.BStr)]
			[DispId(1745027103)]
			get;
			[param: MarshalAs(UnmanagedType.BStr)]
			[param: In]
			[DispId(1745027103)]
			set;
		}

		bool EmiteAvisosVencimento
		{
			[DispId(1745027101)]
			get;
			[DispId(1745027101)]
			[param: In]
			set;
		}

		/// <summary>
		/// The enum crosses as its underlying integer. A value outside the declared members still
		/// marshals without error and shows up as that bare number.
		/// </summary>
		sgSituacaoCredito_0801001 SituacaoCredito
		{
			[DispId(1745027100)]
			get;
			[DispId(1745027100)]
			[param: In]
			set;
		}

		/// <summary>
		/// Currency marshalling holds four decimal places in a scaled 64-bit integer. Decimal
		/// values outside its range fail to convert.
		/// </summary>
		decimal MaximoContaCorrente
		{
			[return: MarshalAs(UnmanagedType.Currency)]
			[DispId(1745027099)]
			get;
			[param: MarshalAs(UnmanagedType.Currency)]
			[param: In]
			[DispId(1745027099)]
			set;
		}

		/// <summary>
		/// This has the same Currency limit as MaximoContaCorrente, about plus or minus
		/// 922,337,203,685,477.5807. A decimal with more than four fractional digits cannot keep
		/// all of them.
		/// </summary>
		decimal MaximoSaldo
		{
			[return: MarshalAs(UnmanagedType.Currency)]
			[DispId(1745027098)]
			get;
			[param: MarshalAs(UnmanagedType.Currency)]
			[param: In]
			[DispId(1745027098)]
			set;
		}

		/// <summary>
		/// This is a 16-bit count of days, so the largest limit that can be set is 32767.
		/// </summary>
		short MaximoDiasAtraso
		{
			[DispId(1745027097)]
			get;
			[DispId(1745027097)]
			[param: In]
			set;
		}

		decimal MaximoTotalDocumento
		{
			[return: MarshalAs(UnmanagedType.Currency)]
			[DispId(1745027096)]
			get;
			[param: MarshalAs(UnmanagedType.Currency)]
			[param: In]
			[DispId(1745027096)]
			set;
		}

		/// <summary>
		/// Only this property and CodigoCliente are 32-bit ints among the Codigo members; the rest
		/// are shorts or strings.
		/// </summary>
		int CodigoPoc
		{
			[DispId(1745027092)]
			get;
			[DispId(1745027092)]
			[param: In]
			set;
		}

		bool PermiteEncomendasDoutraDelegacao
		{
			[DispId(1745027090)]
			get;
			[DispId(1745027090)]
			[param: In]
			set;
		}

		bool PermiteVendasDoutraDelegacao
		{
			[DispId(1745027089)]
			get;
			[DispId(1745027089)]
			[param: In]
			set;
		}

		bool PermiteRecebimentosDoutraDelegacao
		{
			[DispId(1745027088)]
			get;
			[DispId(1745027088)]
			[param: In]
			set;
		}

		bool PermiteMovimentosDoutrasAreasComerciais
		{
			[DispId(1745027087)]
			get;
			[DispId(1745027087)]
			[param: In]
			set;
		}

		bool EIsentoEcoTaxas
		{
			[DispId(1745027086)]
			get;
			[DispId(1745027086)]
			[param: In]
			set;
		}

		bool ESujeitoPassivoIva
		{
			[DispId(1745027085)]
			get;
			[DispId(1745027085)]
			[param: In]
			set;
		}

		bool EIsentoIva
		{
			[DispId(1745027081)]
			get;
			[DispId(1745027081)]
			[param: In]
			set;
		}

		string MotivoIsencaoIva
		{
			[return: MarshalAs(UnmanagedType.BStr)]
			[DispId(1745027080)]
			get;
			[param: MarshalAs(UnmanagedType.BStr)]
			[param: In]
			[DispId(1745027080)]
			set;
		}

		bool TemActividadeIvaTxRed
		{
			[DispId(1745027079)]
			get;
			[DispId(1745027079)]
			[param: In]
			set;
		}

		/// <summary>
		/// The four bank-number parts are separate strings from IBAN, and nothing here keeps the
		/// two forms consistent.
		/// </summary>
		string NIBBanco
		{
			[return: MarshalAs(UnmanagedType.BStr)]
			[DispId(1745027076)]
			get;
			[param: MarshalAs(UnmanagedType.BStr)]
			[param: In]
			[DispId(1745027076)]
			set;
		}

		string NIBBalcao
		{
			[return: MarshalAs(UnmanagedType.BStr)]
			[DispId(1745027075)]
			get;
			[param: MarshalAs(UnmanagedType.BStr)]
			[param: In]
			[DispId(1745027075)]
			set;
		}

		string NIBConta
		{
			[return: MarshalAs(UnmanagedType.BStr)]
			[DispId(1745027074)]
			get;
			[param: MarshalAs(UnmanagedType.BStr)]
			[param: In]
			[DispId(1745027074)]
			set;
		}

		string NIBCheckDigito
		{
			[return: MarshalAs(UnmanagedType.BStr)]
			[DispId(1745027073)]
			get;
			[param: MarshalAs(UnmanagedType.BStr)]
			[param: In]
			[DispId(1745027073)]
			set;
		}

		/// <summary>
		/// IBAN is declared last, so it takes the final vtable slot. New members must be appended
		/// after it so every earlier slot stays where the server expects it.
		/// </summary>
		string IBAN
		{
			[return: MarshalAs(UnmanagedType.BStr)]
			[DispId(1745027072)]
			get;
			[param: MarshalAs(UnmanagedType.BStr)]
			[param: In]
			[DispId(1745027072)]
			set;
		}
	}
}
