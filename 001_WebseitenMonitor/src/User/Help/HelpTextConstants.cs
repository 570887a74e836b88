/*
 * Holds the German help texts of the observation-channel editor as static HTML fragments, one per
 * input field or mode. Each string already contains markup: entities such as &auml; for umlauts,
 * <br> plus CRLF for line breaks and runs of &nbsp; for indentation. Because of this a text must
 * be written into a page as raw HTML, since encoding it again would show the entity names
 * literally. Nothing here is computed; the class only supplies text.
 */
namespace WebseitenMonitor.User.Help
{
	/// <summary>
	/// Only static fields, none of them const or readonly, so any code can overwrite a text for the
	/// whole application domain at run time.
	/// </summary>
	public class HelpTextConstants
	{
		/// <summary>
		/// Explains the two channel kinds: watching user-selected regions of one page for a changed
		/// message, or watching a page and the pages its links lead to, down to a chosen depth.
		/// </summary>
		public static string ChooseKindHelpHtmlText =
			"\r\nEs stehen zwei verschiedene Arten von Beobachtungskan&auml;len zur Verf&uuml;gung.<br>\r\n" +
			"Variante 1 - Benutzerdefinierte Meldung aus Webseite extrahieren und beobachten:<br>\r\n" +
			"&nbsp;&nbsp;&nbsp;Bei dieser Art von Beobachtungskanal k&ouml;nnen Sie individuell selektierte<br>\r\n" +
			"&nbsp;&nbsp;&nbsp;Bereiche f&uuml;r eine Webseite definieren deren &Auml;derung beobachtet wird.<br>\r\n" +
			"Variante 2 - Webseite bis zu einer gewissen Tiefe auf &Auml;nderungen beobachten:<br>\r\n" +
			"&nbsp;&nbsp;&nbsp;Bei dieser Art von Beobachtungskanal k&ouml;nnen Sie eine individuelle Tiefe<br>\r\n" +
			"&nbsp;&nbsp;&nbsp;festlegen. Diese Tiefe bezieht sich auf die weiterf&uuml;hrenden Links der Seite.<br>\r\n";
		
		/// <summary>
		/// A single sentence with no line breaks, unlike the multi-line texts that start and end
		/// with CRLF.
		/// </summary>
		public static string NameHelpHtmlText = 
			"Geben Sie einen beliebigen Namen f&uuml;r den Beobachtungskanal ein.";

		/// <summary>
		/// Asks for the HTTP URL of the base HTML page that is to be watched.
		/// </summary>
		public static string UrlHelpHtmlText = 
			"Geben Sie den Http-Url der zu beobachtenden Basis-Html-Seite ein.";

		/// <summary>
		/// States the depth rule: links are followed up to the given depth, which must be at least
		/// 0, and depth 0 watches only the base page itself. By that rule, depth 1 also takes in
		/// the pages linked directly from the base page.
		/// </summary>
		public static string DepthHelpHtmlText = 
			"\r\nGeben Sie die Tiefe ein, bis zu welcher weiterf&uuml;hrende" +
			"<br>\r\nLinks verfolgt werden sollen.<br>\r\nDie Tiefe muss mindestens " +
			"0 sein, woraufhin nur die Basisseite<br>\r\nselbst beobachtet wird." +
			"\r\n";
		
		/// <summary>
		/// Describes the optional search pattern, a regular expression that narrows the result of
		/// the selection descriptor and whose capture groups can build a custom message. One entity
		/// is split across two literals ("Regul&amp;auml" and ";ren"); concatenation rejoins it, so
		/// it still renders. Raw umlauts such as "können" sit next to entities, so the page
		/// encoding must carry non-ASCII characters.
		/// </summary>
		public static string SearchPatternEnableHelpHtmlText = 
			"\r\nHiermit k&ouml;nnen Sie ein Suchmuster aktivieren.<br>\r\nDadurch können " +
			"das aufgrund der Selektionsbeschreibung ergebende<br>\r\nSelektionserg" +
			"ebnis durch einen beliebigen Regul&auml;ren Ausdruck<br>\r\nweiter ver" +
			"feinern werden. Au&szlig;erdem kann eine beliebige benutzerdefinierte" +
			"<br>\r\nMeldung aus den Werten f&uuml;r Capturing Groups des Regul&auml" +
			";ren Ausdrucks<br>\r\nzusammen gestellt werden.\r\n";

		/// <summary>
		/// The longest text is a condensed reference of the regex syntax a user may type. C#
		/// escapes such as \\d produce a single backslash in the output. Angle brackets in the
		/// group and lookbehind examples are written as &amp;lt; and &amp;gt; because a raw &lt;
		/// would be read by the browser as the start of a tag. For example, \\k&amp;lt;name&amp;gt;
		/// displays as \k&lt;name&gt;.
		/// </summary>
		public static string SearchPatternHelpHtmlText = 
			"\r\nDas Suchmuster legt einen Regul&auml;ren Ausdruck fest welcher auf das<br>\r\n" +
			"Selektionsergebnis entsprechend der Selektionsbeschreibung angewandt<br>\r\n" +
			"wird.<br>\r\n" +
			"Über Capturing Groups können Teile des Ergebnisses der Anwendung des<br>\r\n" +
			"Regul&auml;ren Ausdruckes als Basis f&uuml;r das Zusammenstellen<br>\r\n" +
			"einer benutzerdefinierten Meldung verwendet werden. Den Aufbau Dieser<br>\r\n" +
			"legt dabei die Meldungsvorlage fest.<br>\r\n" +
			"<br>\r\n" +
			"Folgende M&ouml;glichkeiten stellen die Regul&auml;ren Ausdr&uuml;ke zur Verf&uuml;gung:<br>\r\n" +
			"&nbsp;&nbsp;&nbsp;Literale:<br>\r\n" +
			"&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;Literale zielen auf direkte &Uuml;bereinstimmung.<br>\r\n" +
			"&nbsp;&nbsp;&nbsp;Character Classes:<br>\r\n" +
			"&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;Character Classes zielen auf eine beliebige &Uuml;bereinstimmung in der Klasse.<br>\r\n" +
			"&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;Negierte Character Classes hingegen werden durch ein ^ am Anfang gekennzeichnet.<br>\r\n" +
			"&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;Beispiele:<br>\r\n" +
			"&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;[0-9]&nbsp;:&nbsp; 0,1,...,9<br>\r\n" +
			"&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;[A-Za-z_]&nbsp;:&nbsp;A,B,...,Z,a,b,...,z,_<br>\r\n" +
			"&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;[ab]&nbsp;:&nbsp;a,b<br>\r\n" +
			"&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;[^u]&nbsp;:&nbsp;Alle Zeichen au&szlig;er u<br>\r\n" +
			"&nbsp;&nbsp;&nbsp;Character Classes Kurzformen:<br>\r\n" +
			"&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;\\d ist eine Abk&uuml;rzung f&uuml;r [0-9]<br>\r\n" +
			"&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;\\w ist eine Abk&uuml;rzung f&uuml;r [A-Za-z]<br>\r\n" +
			"&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;\\s ist eine Abk&uuml;rzung f&uuml;r [&nbsp;\\t]<br>\r\n" +
			"&nbsp;&nbsp;&nbsp;Punkt:<br>\r\n" +
			"&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;.&nbsp;bringt eine &Uuml;bereinstimmung mit allen Zeichen au&szlig;er<br>\r\n" +
			"&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;einem Zeilenwechsel.<br>\r\n" +
			"&nbsp;&nbsp;&nbsp;Anker:<br>\r\n" +
			"&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;^&nbsp;...&nbsp;Zeilenanfangsanker<br>\r\n" +
			"&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;$&nbsp;...&nbsp;Zeilenendeanker<br>\r\n" +
			"&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;\\A&nbsp;...&nbsp;Textanfangsanker<br>\r\n" +
			"&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;\\Z&nbsp;...&nbsp;Textendeanker<br>\r\n" +
			"&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;\\b&nbsp;...&nbsp;Wortgrenze<br>\r\n" +
			"&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;\\B&nbsp;...&nbsp;Negierte Wortgrenze<br>\r\n" +
			"&nbsp;&nbsp;&nbsp;Alternative:<br>\r\n" +
			"&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;Alternative Auswahl aus Regul&auml;ren Ausdr&uuml;cken.<br>\r\n" +
			"&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;Z.B.: Get|GetValue|Set|SetValue<br>\r\n" +
			"&nbsp;&nbsp;&nbsp;Wiederholungen:<br>\r\n" +
			"&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;Entsprechende &quot;greedy&quot; Wiederholung des vorherigen Zeichens oder Klammerausdrucks.<br>\r\n" +
			"&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;?&nbsp;...&nbsp;0 oder 1 mal<br>\r\n" +
			"&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;*&nbsp;...&nbsp;0 oder beliebig mehrmal<br>\r\n" +
			"&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;+&nbsp;...&nbsp;1 oder beliebig mehrmal<br>\r\n" +
			"&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;{min,max}&nbsp;...&nbsp;min bis max mal<br>\r\n" +
			"&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;{n}&nbsp;...&nbsp;genau n mal<br>\r\n" +
			"&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;Um eine entsprechende &quot;lazy&quot; Variante zu erreichen muss ein ? nachgestellt werden.<br>\r\n" +
			"&nbsp;&nbsp;&nbsp;CapturingGroups:<br>\r\n" +
			"&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;Es werden unbenannte und benannte Capturing Groups unterst&uuml;tzt.<br>\r\n" +
			"&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;Grunds&auml;tzlich erzeugt jede Klammerung eine umbenannte Capturing Group,<br>\r\n" +
			"&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;wobei diese mit 1 beginnend implizit von links nach rechts durchnummeriert werden.<br>\r\n" +
			"&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;Diese unbenannten Capturing Groups k&ouml;nnen mit der Syntax \\n wiederverwendet<br>\r\n" +
			"&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;werden (\\1 setzt also z.B. den Wert der ersten Capturing Group ein).<br>\r\n" +
			"&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;Um die implizite Interpretation einer Klammerung als Capturing Group zu verhindern<br>\r\n" +
			"&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;muss nach der &ouml;ffnenden Klammer ?: geschrieben werden.<br>\r\n" +
			"&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;Benannte Capturing Groups werden in der Form (?&lt;name&gt;group) oder (?'name'group) angegeben.<br>\r\n" +
			"&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;Diese benannten Capturing Groups k&ouml;nnen &uuml;ber die Form \\k&lt;name&gt; oder \\k'name' wiederverwendet werden.<br>\r\n" +
			"&nbsp;&nbsp;&nbsp;Lookahead und Lookbehind:<br>\r\n" +
			"&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;Beispiele:<br>\r\n" +
			"&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;q(?=u)&nbsp;...&nbsp;Positiver Lookahead<br>\r\n" +
			"&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;q(?!u)&nbsp;...&nbsp;Negativer Lookahead<br>\r\n" +
			"&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;(?&lt;=a)b&nbsp;...&nbsp;Positiver Lookbehind<br>\r\n" +
			"&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;(?&lt;!a)b&nbsp;...&nbsp;Negativer Lookahead<br>\r\n" +
			"<br>\r\n" +
			"Beachte: Es handelt sich bei dieser Auflistung nur um einen &Uuml;berblick. Eine entsprechende<br>\r\n" +
			"Vertiefung kann beispielsweise auf http://www.regular-expression.info gefunden werden.\r\n";

		/// <summary>
		/// Documents the placeholders of the message template: $1, $2, ... for numbered groups,
		/// ${name} for named groups and $0 for the whole match. These are the .NET regular
		/// expression substitution forms; under that syntax, pattern (\d+) applied to "Preis 42"
		/// with template "Wert $1" yields "Wert 42".
		/// </summary>
		public static string MessageTemplateHelpHtmlText = 
			"\r\n&Uuml;ber die Meldungsvorlage kann eine beliebige benutzerdefinierte M" +
			"eldung zusammengestellt werden.<br>\r\nDabei k&ouml;nnen die Werte der Cap" +
			"turing Groups des Suchmusters als Parameter verwendet werden.<br>\r\nUnbenan" +
			"nte Capturing Groups k&ouml;nnen dabei &uuml;ber die Form $1,$2,... eingebunden" +
			" werden.<br>\r\nBenannte Capturing Groups hingegen &uuml;ber die Form: ${name}" +
			"<br>\r\nEinen speziellen Parameter stellt $0 dar, er beinhaltet den &Uuml;bere" +
			"instimmungstext des gesamten<br>\r\nRegul&auml;ren Ausdrucks.\r\n";

		/// <summary>
		/// Describes the selection descriptor: either "-" for the whole HTML body, or an id, a
		/// depth and exactly depth layer descriptors closed by "&gt;". &amp;brvbar; renders as the
		/// alternative bar of the grammar. Traced through it, "0;2;DIV,r,1,0;P,l,0,3;&gt;" has id 0
		/// and depth 2. Its first layer is a DIV with one same-named sibling before it, located by
		/// counting up from the lowest index (r). Its second layer is a P with three same-named
		/// siblings after it, located by counting down from the highest (l).
		/// </summary>
		public static string SelectedElementsPositionDescriptorHelpHtmlText =
			"\r\nDie Selektionsbeschreibung ist ein propriet&auml;res Format zur" +
			" Beschreibung von Selektionen<br>\r\nin einer Html-Seite basierend auf de" +
			"ren hierarchischer Position im DOM-Baum.<br>\r\nDiese Selektionsbeschreibu" +
			"ng wird normalerweise &uuml;ber den graphischen Selektionsmodus<br>\r\nbei" +
			"m Erzeugen eines neuen Beobachtungskanals automatisch generiert.<br>\r\nFalls" +
			" ein h&auml;ndischer Eingriff gew&uuml;nscht wir kann dieser nach folgend" +
			"er Syntax<br>\r\ndurchgef&uuml;hrt werden.<br>\r\nDie Selektionsbeschreibung " +
			"muss folgende syntaktische Struktur aufweisen:<br>\r\n" +
			"&nbsp;&nbsp;&nbsp;ElementsPositionDescriptor = &quot;-&quot; &brvbar; " +
			"(id &quot;;&quot; depth &quot;;&quot; " +
			"LayerDescriptor{depth} &quot;&gt;&quot;).<br>\r\n" +
			"&nbsp;&nbsp;&nbsp;LayerDescriptor = nodeName &quot;,&quot; SearchDirection &quot;," +
			"&quot; numSamePrevSib &quot;,&quot; numSameNextSib &quot;;&quot;.<br>\r\n" +
			"&nbsp;&nbsp;&nbsp;SearchDirection = &quot;r&quot; &brvbar; &quot;l&quot; &brvbar; &quot;b&quot;.<br>\r\n" +
			"wobei:<br>\r\n" +
			"&nbsp;&nbsp;&nbsp;ElementsPositionDescriptor = &quot;-&quot; .. Leere Selektionsbeschreibung " +
			"welche gesamten Html-Body bezeichnet.<br>\r\n" +
			"&nbsp;&nbsp;&nbsp;id .. Stetig steigende nichtnegative id (je fr&uuml;her selektiert, desto " +
			"niedriger).<br>\r\n" +
			"&nbsp;&nbsp;&nbsp;depth .. Tiefe des selktierten Elements im DOM-Baum mit Htmp-Body Knoten als Wurzel.<br>\r\n" +
			"&nbsp;&nbsp;&nbsp;nodeName .. Name des DOM-Knotenelements entsprechend dem DOM-Kontenattribut nodeName.<br>\r\n" +
			"&nbsp;&nbsp;&nbsp;searchDirection .. Suchrichtung nach welcher das Element entsprechend der Anzahl " +
			"der gleichbenannten Zwillinge auf<br>\r\n&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;" +
			"&nbsp;&nbsp;&nbsp;gleicher Ebene gesucht werden soll.<br>\r\n" +
			"&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&quot;r&quot; .. rechts (Von niedriger indizierten gleichbenannten " +
			"Zwillingen aufw&auml;rts).<br>\r\n" +
			"&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&quot;l&quot; .. links (Von h&ouml;her indizierten " +
			"gleichbenannten Zwillingen abw&auml;rts).<br>\r\n" +
			"&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&quot;b&quot; .. beide.<br>\r\n" +
			"&nbsp;&nbsp;&nbsp;numSamePrevSib .. Anzahl der gleichbenannten vorhergehenden Zwillinge auf " +
			"aktueller Ebene.<br>\r\n" +
			"&nbsp;&nbsp;&nbsp;numSameNextSib .. Anzahl der gleichbenannten nachfolgenden Zwillinge auf " +
			"aktueller Ebene.\r\n";

		/// <summary>
		/// Explains the graphical selection mode: elements are highlighted on mouse-over, a click
		/// marks the highlighted one, and pressing Return submits all marked elements as the basis
		/// of the selection.
		/// </summary>
		public static string CreateNewUserDefinedMessageObservationGuiChooseHelpHtmlText =
			"\r\nIn diesem Modus k&ouml;nnen Sie die zu beobachtenden Elemente der Seite durch graphische Selektion festlegen." +
			"<br>\r\n" +
			"Potentielle Elemente werden dabei bei Hervorgehoben wenn Sie den Mauszeiger dar&uuml;ber bewegen. Durch" +
			"<br>\r\n" +
			"einen Klick auf das hervorgehobene Element k&ouml;nnen Sie diese markieren. Durch Bet&auml;tigen der" +
			"<br>\r\n" +
			"Return-Taste werden die markierten Elemente als Selektionsgrundlage &uuml;bermittelt.<br> \r\n";
		
		/// <summary>
		/// Counterpart of the graphical mode, in which every channel parameter, the selection
		/// descriptor included, is typed in as text.
		/// </summary>
		public static string CreateNewUserDefinedMessageObservationExpertChooseHelpHtmlText = 
			"\r\nIn diesem Modus k&ouml;nnen Sie alle Parameter des Beobachtungskanals textuell eingeben.\r\n";
	}
}
