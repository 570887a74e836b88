// Selection mode of the graphical wizard. The enhanced page calls wsmInitSelection() from body
// onload. Hovering highlights an element, a click marks or unmarks it (links are not followed),
// Return writes the selection descriptor of the marked elements into the field selectionPath of
// the injected hidden form and submits it. The descriptor describes each element's place below
// the body as in the original page, so the injected form is not counted.

var wsmForm = null;
var wsmMarked = new Array();

function wsmInitSelection() {
	// the injected form: the first one with a selectionPath field
	for (var i = 0; i < document.forms.length && wsmForm == null; i++)
		if (document.forms[i].elements["selectionPath"])
			wsmForm = document.forms[i];
	document.addEventListener("mouseover", wsmOver, true);
	document.addEventListener("mouseout", wsmOut, true);
	document.addEventListener("click", wsmClick, true);
	document.addEventListener("keydown", wsmKey, true);
}

function wsmIndexOf(el) {
	for (var i = 0; i < wsmMarked.length; i++)
		if (wsmMarked[i] == el)
			return i;
	return -1;
}

function wsmShow(el, hover) {
	if (el.wsmOutline == null)
		el.wsmOutline = el.style.outline;
	if (hover)
		el.style.outline = "2px dashed #0000ff";
	else if (wsmIndexOf(el) >= 0)
		el.style.outline = "2px solid #ff0000";
	else
		el.style.outline = el.wsmOutline;
}

function wsmOver(e) {
	if (e.target.nodeType == 1)
		wsmShow(e.target, true);
}

function wsmOut(e) {
	if (e.target.nodeType == 1)
		wsmShow(e.target, false);
}

function wsmClick(e) {
	var el = e.target;
	e.preventDefault();
	e.stopPropagation();
	// only the body and what lies in it can be described
	if (el.nodeType != 1 || (el != document.body && !document.body.contains(el)))
		return false;
	var i = wsmIndexOf(el);
	if (i >= 0)
		wsmMarked.splice(i, 1);
	else
		wsmMarked.push(el);
	wsmShow(el, false);
	return false;
}

// id;depth; then per layer from the body down nodeName,b,numSamePrevSib,numSameNextSib; then >
function wsmDescribe(el, id) {
	var layers = "";
	var depth = 0;
	for (; el != document.body; el = el.parentNode) {
		var name = el.nodeName.toLowerCase();
		var prev = 0, next = 0, s;
		for (s = el.previousSibling; s != null; s = s.previousSibling)
			if (s.nodeType == 1 && s != wsmForm && s.nodeName.toLowerCase() == name)
				prev++;
		for (s = el.nextSibling; s != null; s = s.nextSibling)
			if (s.nodeType == 1 && s != wsmForm && s.nodeName.toLowerCase() == name)
				next++;
		layers = name + ",b," + prev + "," + next + ";" + layers;
		depth++;
	}
	return id + ";" + depth + ";" + layers + ">";
}

function wsmKey(e) {
	if (e.keyCode != 13)
		return true;
	e.preventDefault();
	// nothing marked: the whole body
	var path = (wsmMarked.length == 0 ? "-" : "");
	for (var i = 0; i < wsmMarked.length; i++)
		path += wsmDescribe(wsmMarked[i], i);
	wsmForm.elements["selectionPath"].value = path;
	wsmForm.submit();
	return false;
}
