/*
 * Stand-in for the jQuery SimpleModal plug-in, which npm does not serve: only the two calls the
 * pages make, $.modal(contenido) to open a modal window over the page and $.modal.close().
 */
(function ($) {
    $.modal = function (contenido) {
        $.modal.close();
        $('<div id="simplemodal-overlay"></div>').css({ position: 'fixed', top: 0, left: 0, width: '100%', height: '100%',
            background: '#000', opacity: 0.5, zIndex: 1000 }).appendTo('body');
        $('<div id="simplemodal-container"></div>').css({ position: 'fixed', top: '30px', left: '50%',
            transform: 'translateX(-50%)', background: '#fff', zIndex: 1001 }).append(contenido).appendTo('body');
    };
    $.modal.close = function () {
        $('#simplemodal-overlay, #simplemodal-container').remove();
    };
})(jQuery);
