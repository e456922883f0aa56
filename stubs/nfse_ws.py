"""Stand-in for the municipal NFS-e web service (ABRASF 2.02, SOAP 1.1), keeping what it issues in memory.
Usage: python3 stubs/nfse_ws.py PORT"""
import datetime, random, sys, xml.etree.ElementTree as ET
from http.server import BaseHTTPRequestHandler, HTTPServer
from xml.sax.saxutils import escape

NS = 'http://www.abrasf.org.br/nfse.xsd'
N = {'n': NS, 'ds': 'http://www.w3.org/2000/09/xmldsig#'}
ET.register_namespace('', NS)
notas, rpss = {}, set()
agora = lambda: datetime.datetime.now().isoformat(timespec='seconds')
erro = lambda mensagem: ('<ListaMensagemRetorno><MensagemRetorno><Codigo>E1</Codigo><Mensagem>%s</Mensagem>'
                         '<Correcao>Revise o pedido</Correcao></MensagemRetorno></ListaMensagemRetorno>' % mensagem)
cancelamento = lambda nota: '<NfseCancelamento><Confirmacao><DataHora>%s</DataHora></Confirmacao></NfseCancelamento>' % nota['cancelada']


def comp(numero, nota):
    return ('<CompNfse><Nfse><InfNfse><Numero>%s</Numero><CodigoVerificacao>%s</CodigoVerificacao><DataEmissao>%s</DataEmissao>'
            '<DeclaracaoPrestacaoServico>%s</DeclaracaoPrestacaoServico></InfNfse></Nfse>%s</CompNfse>'
            % (numero, nota['codigo'], nota['data'], nota['declaracao'], cancelamento(nota) if nota['cancelada'] else ''))


def GerarNfse(dados):
    declaracao = dados.find('.//n:InfDeclaracaoPrestacaoServico', N)
    chave = tuple(declaracao.findtext(c, '', N) for c in ('n:Prestador/n:CpfCnpj/*', './/n:Numero', './/n:Serie'))
    if dados.find('.//ds:Signature', N) is None or chave in rpss:
        return erro('RPS sem assinatura ou já enviado')
    rpss.add(chave)
    numero = '%d%011d' % (datetime.date.today().year, len(notas) + 1)
    notas[numero] = dict(prestador=chave[0], codigo='%08X' % random.getrandbits(32), data=agora(),
                         declaracao=ET.tostring(declaracao, 'unicode'), cancelada=None)
    return '<ListaNfse>%s</ListaNfse>' % comp(numero, notas[numero])


def CancelarNfse(dados):
    nota = notas.get(dados.findtext('.//n:Numero', '', N))
    if not nota or nota['cancelada']:
        return erro('NFS-e não encontrada ou já cancelada')
    nota['cancelada'] = agora()
    return '<RetCancelamento>%s</RetCancelamento>' % cancelamento(nota)


def ConsultarNfseFaixa(dados):
    inicial, final = (int(dados.findtext('.//n:NumeroNfse' + c, '0', N)) for c in ('Inicial', 'Final'))
    achadas = ''.join(comp(numero, nota) for numero, nota in notas.items()
                      if nota['prestador'] == dados.findtext('.//n:CpfCnpj/*', '', N) and inicial <= int(numero) <= final)
    return '<ListaNfse>%s</ListaNfse>' % achadas if achadas else erro('Nenhuma NFS-e na faixa')


class Servico(BaseHTTPRequestHandler):
    def do_POST(self):
        pedido = ET.fromstring(self.rfile.read(int(self.headers['Content-Length'])))[0][0]
        operacao = pedido.tag.split('}')[1][:-7]
        resposta = '<%sResposta xmlns="%s">%s</%sResposta>' % (operacao, NS, globals()[operacao](ET.fromstring(pedido[1].text)), operacao)
        self.send_response(200)
        self.end_headers()
        self.wfile.write(('<s:Envelope xmlns:s="http://schemas.xmlsoap.org/soap/envelope/"><s:Body><%sResponse xmlns="http://nfse.abrasf.org.br">'
                          '<outputXML>%s</outputXML></%sResponse></s:Body></s:Envelope>' % (operacao, escape(resposta), operacao)).encode())


HTTPServer(('127.0.0.1', int(sys.argv[1])), Servico).serve_forever()
